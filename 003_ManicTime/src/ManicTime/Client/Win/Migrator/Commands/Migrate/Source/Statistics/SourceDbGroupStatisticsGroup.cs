/*
 * Holds a group-statistics group, with nullable GroupId and FolderId. Read builds the object from
 * a query row.
 */
using Finkit.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbGroupStatisticsGroup
    {
        private int _groupStatisticsGroupId;

        private int _groupStatisticsId;

        private int? _groupId;

        private int? _folderId;

        public int GroupStatisticsGroupId
        {
        get
        {
        return this._groupStatisticsGroupId;
        }
        set
        {
        this._groupStatisticsGroupId=value;
        }
        }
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
        public int? GroupId
        {
        get
        {
        return this._groupId;
        }
        set
        {
        this._groupId=value;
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

        /// <summary>
        /// An int, although its name suggests text.
        /// </summary>
        public int GroupName { get; set; }
        public string DateHour { get; set; }
        public string GroupChangedAt { get; set; }

        /// <summary>
        /// One row of GetGroupStatisticsGroup (statistics key, group key, group duration); none of
        /// its columns has a member here.
        /// </summary>
        public static SourceDbGroupStatisticsGroup Read(SourceDataReader record)
        {
            return new SourceDbGroupStatisticsGroup();
        }
    }
}
