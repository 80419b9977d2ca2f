/*
 * Draws a small black triangle near the right edge of the adorned element, pointing up for
 * ascending and down for descending order.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace eDownloadManager
{
    /// <summary>
    /// The arrow on the header of the sorted column
    /// </summary>
    public class SortAdorner : Adorner
    {
        /// <summary>
        /// Both triangles are 8 units wide and 5 high, within the box from 0,0 to 8,5.
        /// </summary>
        private static readonly Geometry s_ArrowUp = Geometry.Parse("M 0,5 L 4,0 L 8,5 Z");
        private static readonly Geometry s_ArrowDown = Geometry.Parse("M 0,0 L 4,5 L 8,0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection direction)
            : base(element)
        {
            Direction = direction;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Size size = AdornedElement.RenderSize;
            // Elements narrower than 20 units get no arrow.
            if (size.Width < 20)
                return;

            // For a 100×25 header the shift is (88, 10), so the arrow spans x 88–96 and is
            // centered vertically.
            drawingContext.PushTransform(new TranslateTransform(size.Width - 12, (size.Height - 5) / 2));
            drawingContext.DrawGeometry(Brushes.Black, null, Direction == ListSortDirection.Ascending ? s_ArrowUp : s_ArrowDown);
            // Pop removes the shift so that later drawing is not moved.
            drawingContext.Pop();
        }
    }
}
