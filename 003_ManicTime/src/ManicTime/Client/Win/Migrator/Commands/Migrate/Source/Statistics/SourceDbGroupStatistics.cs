/*
 * Maps one row of the group-statistics query onto an object through Read, which picks result
 * columns by position.
 */
using Finkit.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbGroupStatistics
    {
        private int _groupStatisticsId;

        private string _operator;

        public int GroupStatisticsId
        {
        get
        {
        return this._groupStatisticsId;
        }
        set
        {
        this._groupStatisticsId=value;
        }
        }
        public string Operator
        {
        get
        {
        return this._operator;
        }
        set
        {
        this._operator=value;
        }
        }

        public int GroupId { get; set; }
        public string Value { get; set; }
        public string StatisticsKey { get; set; }
        public string GroupKey { get; set; }

        /// <summary>
        /// One row of GetGroupStatistics: statistics id, start, end, statistics key, group key, group
        /// duration (kept as Value).
        /// </summary>
        public static SourceDbGroupStatistics Read(SourceDataReader record)
        {
            return new SourceDbGroupStatistics
            {
                GroupStatisticsId = record.GetInt32(0),
                StatisticsKey = record.GetString(3),
                GroupKey = record.GetString(4),
                Value = record.GetString(5)
            };
        }
    }
}
