/*
 * Holds a statistics group: its id, name, display order, group type, optional graph type,
 * grouping, update time and optional timeline id. A second set of properties covers Id, GroupId,
 * time range, active flag, creation time and timezone. Read builds the object from one row of the
 * statistics-groups query.
 */
using Finkit.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbStatisticsGroup
    {
        private int _statisticsGroupId;

        private string _name;

        private int _displayOrder;

        private int _statisticsGroupType;

        private int? _graphType;

        private int _groupBy;

        private int _updatedTimestamp;

        private int? _timelineId;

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
        public int DisplayOrder
        {
        get
        {
        return this._displayOrder;
        }
        set
        {
        this._displayOrder=value;
        }
        }
        public int StatisticsGroupType
        {
        get
        {
        return this._statisticsGroupType;
        }
        set
        {
        this._statisticsGroupType=value;
        }
        }
        /// <summary>
        /// Nullable, like TimelineId below, so "no graph type" is kept apart from graph type 0.
        /// </summary>
        public int? GraphType
        {
        get
        {
        return this._graphType;
        }
        set
        {
        this._graphType=value;
        }
        }
        public int GroupBy
        {
        get
        {
        return this._groupBy;
        }
        set
        {
        this._groupBy=value;
        }
        }
        public int UpdatedTimestamp
        {
        get
        {
        return this._updatedTimestamp;
        }
        set
        {
        this._updatedTimestamp=value;
        }
        }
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

        public int Id { get; set; }
        /// <summary>
        /// A string here, while GroupId is an int on the other statistics types.
        /// </summary>
        public string GroupId { get; set; }
        public int TimeFrom { get; set; }
        public int TimeTo { get; set; }
        public string UpdatedAtUTC { get; set; }
        public int IsActive { get; set; }
        public int CreatedAtUTC { get; set; }
        public string Timezone { get; set; }

        /// <summary>
        /// One row of GetStatisticsGroups: statistics id, statistics key, group key, group id, group
        /// name.
        /// </summary>
        public static SourceDbStatisticsGroup Read(SourceDataReader record)
        {
            return new SourceDbStatisticsGroup
            {
                StatisticsGroupId = record.GetInt32(0),
                Name = record.GetString(4)
            };
        }
    }
}
