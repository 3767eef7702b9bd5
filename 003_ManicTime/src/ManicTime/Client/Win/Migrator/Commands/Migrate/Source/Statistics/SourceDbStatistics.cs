/*
 * Holds a statistics definition: its id, name, color, visibility, type, group id and an optional
 * timeline id. A second set of properties covers Id, Time, Type, Value, CreatedAtUTC and Timezone.
 * Read builds the object from a row of the statistics query.
 */
using Finkit.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbStatistics
    {
        private int _statisticsId;

        private string _name;

        private int _color;

        private bool _isVisible;

        private string _statisticsType;

        private int _statisticsGroupId;

        private int? _timelineId;

        public int StatisticsId
        {
        get
        {
        return this._statisticsId;
        }
        set
        {
        this._statisticsId=value;
        }
        }
        public string Name
        {
        get
        {
        return this._name;
        }
        set
        {
        this._name=value;
        }
        }
        public int Color
        {
        get
        {
        return this._color;
        }
        set
        {
        this._color=value;
        }
        }
        public bool IsVisible
        {
        get
        {
        return this._isVisible;
        }
        set
        {
        this._isVisible=value;
        }
        }
        public string StatisticsType
        {
        get
        {
        return this._statisticsType;
        }
        set
        {
        this._statisticsType=value;
        }
        }
        public int StatisticsGroupId
        {
        get
        {
        return this._statisticsGroupId;
        }
        set
        {
        this._statisticsGroupId=value;
        }
        }
        /// <summary>
        /// Nullable, so a statistic that belongs to no timeline reads null instead of 0.
        /// </summary>
        public int? TimelineId
        {
        get
        {
        return this._timelineId;
        }
        set
        {
        this._timelineId=value;
        }
        }

        /// <summary>
        /// Id and StatisticsId are separate properties, and setting one leaves the other unchanged.
        /// </summary>
        public int Id { get; set; }
        public string Time { get; set; }
        public int Type { get; set; }
        public string Value { get; set; }
        public int CreatedAtUTC { get; set; }
        public string Timezone { get; set; }

        /// <summary>
        /// One row of GetStatistics: statistics key (kept as Name), start, end.
        /// </summary>
        public static SourceDbStatistics Read(SourceDataReader record)
        {
            return new SourceDbStatistics { Name = record.GetString(0) };
        }
    }
}
