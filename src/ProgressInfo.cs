/*
 * Holds a progress value and maximum and raises PropertyChanged whenever either is set, so bound
 * controls refresh.
 */
using System.ComponentModel;

namespace eDownloadManager
{
    /// <summary>
    /// The value and maximum of the main window's progress bar
    /// </summary>
    public class ProgressInfo : INotifyPropertyChanged
    {
        private double m_dProgressValue;
        private double m_dProgressMaximum;

        public event PropertyChangedEventHandler PropertyChanged;

        public double ProgressValue
        {
            get { return m_dProgressValue; }
            // Raises the event on every assignment, even when the value is unchanged.
            set
            {
                m_dProgressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        public double ProgressMaximum
        {
            get { return m_dProgressMaximum; }
            set
            {
                m_dProgressMaximum = value;
                OnPropertyChanged("ProgressMaximum");
            }
        }

        private void OnPropertyChanged(string sPropertyName)
        {
            // The local copy keeps the null check and the call on the same delegate, even if the
            // last handler is removed in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(sPropertyName));
        }
    }
}
