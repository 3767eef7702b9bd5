/*
 * Backs one row in the calendar picker, pairing a folder with its checked state. Both setters
 * return early when the value is unchanged and otherwise raise PropertyChanged. IsSelected and
 * Folder forward to the same fields, so setting them raises the notification under the names
 * IsChecked or OutlookCalendarFolder.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool isChecked;

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }

                isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        private OutlookCalendarFolder outlookCalendarFolder;

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get { return outlookCalendarFolder; }
            set
            {
                if (outlookCalendarFolder == value)
                {
                    return;
                }

                outlookCalendarFolder = value;
                OnPropertyChanged("OutlookCalendarFolder");
            }
        }

        public bool IsSelected { get => IsChecked; set => IsChecked = value; }

        public OutlookCalendarFolder Folder { get => OutlookCalendarFolder; set => OutlookCalendarFolder = value; }

        /// <summary>
        /// The empty default handler lets OnPropertyChanged invoke the event without a null check,
        /// even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
