/*
 * Code-behind for the wizard page view; its constructor only loads the XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        public AddOutlookCalendarSourceTimelineView()
        {
            this.InitializeComponent();
        }
    }
}
