/*
 * Holds one TimelineShares row, which links a local timeline to a server and a server-side
 * timeline id. The row also carries an update-state key and start, end and last-change times. An
 * empty constructor supports object initializers and serializers, and the row constructor copies
 * the share id and the timeline id.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public class SourceTimelineShare
    {
        private int _timelineShareId;

        private int _serverId;

        private int _timelineId;

        private string _serverTimelineId;

        private string _updateStateKey;

        public int TimelineShareId
        {
        get
        {
        return this._timelineShareId;
        }
        set
        {
        this._timelineShareId=value;
        }
        }
        public int ServerId
        {
        get
        {
        return this._serverId;
        }
        set
        {
        this._serverId=value;
        }
        }
        public int TimelineId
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
        /// A string, unlike the int TimelineId, so the server's id is kept in whatever form the
        /// server gives it.
        /// </summary>
        public string ServerTimelineId
        {
        get
        {
        return this._serverTimelineId;
        }
        set
        {
        this._serverTimelineId=value;
        }
        }
        public string UpdateStateKey
        {
        get
        {
        return this._updateStateKey;
        }
        set
        {
        this._updateStateKey=value;
        }
        }

        public const string TableName = "TimelineShares";

        public long StartTime { get; set; }
        public long EndTime { get; set; }
        public long LastChangeTime { get; set; }
        /// <summary>
        /// ExpiryTime and AccessCount are nullable, so a missing value stays null and is not
        /// confused with 0.
        /// </summary>
        public long? ExpiryTime { get; set; }
        public long? AccessCount { get; set; }

        public SourceTimelineShare()
        {
        }

        /// <summary>
        /// Sets TimelineShareId and TimelineId. ServerId, the string keys and the times keep their
        /// defaults (0, null and 0), and the two nullable longs stay null until set.
        /// </summary>
        public SourceTimelineShare(int id, int timelineId, string accessCode, bool isLocked, bool hasExpired, string expiresAt,
            string personalizationProperties, string description, string createdAt, string owner)
        {
            TimelineShareId = id;
            TimelineId = timelineId;
        }
    }
}
