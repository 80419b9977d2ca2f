using System;

namespace eDownloadManager
{
    /// <summary>
    /// A window handle as Windows Forms dialogs take their owner
    /// </summary>
    public class OldWindow : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// only holds the handle; it is neither checked nor released here.
        /// </summary>
        private readonly IntPtr m_hWnd;

        public OldWindow(IntPtr handle)
        {
            m_hWnd = handle;
        }

        public IntPtr Handle
        {
            get { return m_hWnd; }
        }
    }
}
