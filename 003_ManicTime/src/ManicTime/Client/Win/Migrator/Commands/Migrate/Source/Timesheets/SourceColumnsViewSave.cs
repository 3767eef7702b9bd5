/*
 * Mutable column settings for a saved timesheet: whether to include comments, whether to hide
 * columns with zero results, and the column types as integers. ColumnTypes stays null until set.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceColumnsViewSave
    {
        private bool _includeComments;

        public bool IncludeComments
        {
            get { return _includeComments; }
            set { _includeComments = value; }
        }

        private bool _hideZeroResultColumns;

        public bool HideZeroResultColumns
        {
            get { return _hideZeroResultColumns; }
            set { _hideZeroResultColumns = value; }
        }

        private int[] _columnTypes;

        public int[] ColumnTypes
        {
            get { return _columnTypes; }
            set { _columnTypes = value; }
        }
    }
}
