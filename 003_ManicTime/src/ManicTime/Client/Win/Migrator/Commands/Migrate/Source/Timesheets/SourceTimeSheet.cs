/*
 * Mutable model of one saved timesheet, grouping its date range, total type, columns, timeline
 * selection and rounding settings with a filter, a time-format flag, a name and a name translation
 * key. Read builds it from a data row: column 1 holds the whole sheet as JSON, which
 * Newtonsoft.Json deserializes into this class and its nested view-save classes. The serializer
 * settings come from JsonSerializerSettingsFactory. Every property is backed by a plain field with
 * a public setter, which deserialization fills.
 */
using Finkit.ManicTime.Shared.Database;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceTimeSheet
    {
        private SourceDateRangeViewSave _dateRangeViewSave;

        public SourceDateRangeViewSave DateRangeViewSave
        {
            get { return _dateRangeViewSave; }
            set { _dateRangeViewSave = value; }
        }

        private TotalType _totalByViewSave;

        public TotalType TotalByViewSave
        {
            get { return _totalByViewSave; }
            set { _totalByViewSave = value; }
        }

        private SourceColumnsViewSave _columnsViewSave;

        public SourceColumnsViewSave ColumnsViewSave
        {
            get { return _columnsViewSave; }
            set { _columnsViewSave = value; }
        }

        private SourceTimelineSelectViewSave _timelineSelectViewSave;

        public SourceTimelineSelectViewSave TimelineSelectViewSave
        {
            get { return _timelineSelectViewSave; }
            set { _timelineSelectViewSave = value; }
        }

        private SourceRoundViewSave _roundViewSave;

        public SourceRoundViewSave RoundViewSave
        {
            get { return _roundViewSave; }
            set { _roundViewSave = value; }
        }

        private string _filter;

        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        private bool _useTimeFormat;

        public bool UseTimeFormat
        {
            get { return _useTimeFormat; }
            set { _useTimeFormat = value; }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _nameTranslationKey;

        public string NameTranslationKey
        {
            get { return _nameTranslationKey; }
            set { _nameTranslationKey = value; }
        }

        /// <summary>
        /// One row of SELECT * FROM TimeSheets: id, the sheet as JSON, deleted flag.
        /// </summary>
        public static SourceTimeSheet Read(SourceDataReader record)
        {
            // Only column 1 is read, so the id in column 0 and the deleted flag in column 2 are
            // not carried into the result. Nested sections missing from the JSON stay null.
            return JsonConvert.DeserializeObject<SourceTimeSheet>(record.GetString(1), JsonSerializerSettingsFactory.Create());
        }
    }
}
