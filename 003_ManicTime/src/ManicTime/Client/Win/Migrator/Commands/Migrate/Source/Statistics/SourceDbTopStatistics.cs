/*
 * Holds a top-statistics entry: its id, the top count and type, an optional folder, and the
 * statistics and folder keys with a duration. Read builds it from one query row.
 */
using Finkit.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbTopStatistics
    {
        private int _topStatisticsId;

        private int _topCount;

        private string _topType;

        private int? _folderId;

        public int TopStatisticsId
        {
        get
        {
        return this._topStatisticsId;
        }
        set
        {
        this._topStatisticsId=value;
        }
        }
        public int TopCount
        {
        get
        {
        return this._topCount;
        }
        set
        {
        this._topCount=value;
        }
        }
        public string TopType
        {
        get
        {
        return this._topType;
        }
        set
        {
        this._topType=value;
        }
        }
        public int? FolderId
        {
        get
        {
        return this._folderId;
        }
        set
        {
        this._folderId=value;
        }
        }

        public int TimelineId { get; set; }
        public int GroupId { get; set; }
        public string Value { get; set; }
        public long Duration { get; set; }
        public string StatisticsKey { get; set; }
        public string FolderKey { get; set; }

        /// <summary>
        /// One row of GetTopStatistics: statistics id, start, end, statistics key, folder key, folder
        /// duration.
        /// </summary>
        public static SourceDbTopStatistics Read(SourceDataReader record)
        {
            return new SourceDbTopStatistics
            {
                TopStatisticsId = record.GetInt32(0),
                StatisticsKey = record.GetString(3),
                FolderKey = record.GetString(4),
                Duration = record.IsDBNull(5) ? 0 : (long)record.GetInt32(5)
            };
        }
    }
}
