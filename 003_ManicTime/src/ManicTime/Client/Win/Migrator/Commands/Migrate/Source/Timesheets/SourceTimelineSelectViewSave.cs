/*
 * Holds the timelines a saved timesheet selects, as a string array that stays null until set.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceTimelineSelectViewSave
    {
        private string[] _selectedTimelines;

        public string[] SelectedTimelines
        {
            get { return _selectedTimelines; }
            set { _selectedTimelines = value; }
        }
    }
}
