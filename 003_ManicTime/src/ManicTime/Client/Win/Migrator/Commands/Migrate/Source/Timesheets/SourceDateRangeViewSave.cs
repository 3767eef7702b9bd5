/*
 * Mutable holder for a timesheet's saved date range: a SourceDateRangeType plus From and To
 * integers. Each is a plain field-backed property that holds its zero value until set.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceDateRangeViewSave
    {
        private SourceDateRangeType _dateRangeType;

        public SourceDateRangeType DateRangeType
        {
            get { return _dateRangeType; }
            set { _dateRangeType = value; }
        }

        private int _from;

        public int From
        {
            get { return _from; }
            set { _from = value; }
        }

        private int _to;

        public int To
        {
            get { return _to; }
            set { _to = value; }
        }
    }
}
