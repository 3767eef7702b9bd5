using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// One tag source instance's cached tag list, as read from the old installation;
    /// TagSourceInstanceId ties it to its instance and Timestamp is kept as the raw string it was
    /// stored as.
    /// </summary>
    public class SourceTagSourceInstanceCacheDocument
    {
        private SourceTagSourceItem[] _tags;

        private string _timestamp;

        private int _tagSourceInstanceId;

        [JsonProperty("UnknownDurationInSeconds")]
        private long _unknownDurationInSeconds;

        /// <summary>
        /// Null when no list was stored; an empty array means a cached list with no entries.
        /// </summary>
        public SourceTagSourceItem[] Tags
        {
        get
        {
        return this._tags;
        }
        set
        {
        this._tags=value;
        }
        }
        public string Timestamp
        {
        get
        {
        return this._timestamp;
        }
        set
        {
        this._timestamp=value;
        }
        }
        public int TagSourceInstanceId
        {
        get
        {
        return this._tagSourceInstanceId;
        }
        set
        {
        this._tagSourceInstanceId=value;
        }
        }

        public const string TableName = "TagSourceInstanceCaches";

        public SourceTagSourceInstanceCacheDocument()
        {
        }

        /// <summary>
        /// The cached document (documentData, JSON: its entries under Tags, each with its tags and
        /// DurationInSeconds, and UnknownDurationInSeconds) of the tag source with the given index.
        /// </summary>
        public SourceTagSourceInstanceCacheDocument(int tagSourceIndex, int subIndex, string tagSourceName, string tagSourceGuid,
            string documentGuid, string documentData, string documentDescription, string documentCacheId, long isInCache)
        {
            if (documentData != null)
            {
                JsonConvert.PopulateObject(documentData, this);
            }
            TagSourceInstanceId = tagSourceIndex;
        }

        public SourceTagSourceItem[] GetEntries()
        {
            return this._tags;
        }

        /// <summary>
        /// The duration the cached document holds for no entry; 0 when it holds none.
        /// </summary>
        public long GetUnknownDurationInSeconds()
        {
            return this._unknownDurationInSeconds;
        }
    }
}
