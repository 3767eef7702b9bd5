namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A "top N" statistic: how many entries to show, what kind, and optionally which folder.
    /// </summary>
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
        /// <summary>
        /// Zero is kept as read; nothing here checks for a positive count.
        /// </summary>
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
    }
}
