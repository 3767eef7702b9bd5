using System;
using Finkit.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Read-only copy of one activity row; StartTime and EndTime are kept as given, with no check
    /// that the start precedes the end.
    /// </summary>
    public class SourceActivity
    {
        readonly int activityId;
        readonly string displayName;
        readonly int? groupId;
        readonly int? groupListId;
        readonly DateTimeOffset startTime;
        readonly DateTimeOffset endTime;
        readonly string textData;

        public int ActivityId => activityId;

        public string DisplayName => displayName;

        public int? GroupId => groupId;

        public int? GroupListId => groupListId;

        public DateTimeOffset StartTime => startTime;

        public DateTimeOffset EndTime => endTime;

        /// <summary>
        /// Raw XML text, read by SourceEntityTextDataHelper.GetMappedValuesFromTextData.
        /// </summary>
        public string TextData => textData;

        public SourceActivity(int activityId, string displayName, int? groupId, int? groupListId,
            DateTimeOffset startTime, DateTimeOffset endTime, string textData)
        {
            this.activityId = activityId;
            this.displayName = displayName;
            this.groupId = groupId;
            this.groupListId = groupListId;
            this.startTime = startTime;
            this.endTime = endTime;
            this.textData = textData;
        }

        /// <summary>
        /// The key of the activity's group, as GetActivities reads it; the group id is resolved from it.
        /// </summary>
        public string GroupKey { get; private set; }

        /// <summary>
        /// One row of GetActivities' SELECT: id, key, timeline, start and end (UTC), group key, group
        /// durations, properties, flags. The row holds the group's key, not its id, and no group
        /// list: the key is kept, and both links stay null.
        /// </summary>
        public static SourceActivity Read(SourceDataReader record)
        {
            return new SourceActivity(
                record.GetInt32(0),
                record.GetString(1),
                null,
                null,
                new DateTimeOffset(DateTime.SpecifyKind(record.GetDateTime(3), DateTimeKind.Utc)),
                new DateTimeOffset(DateTime.SpecifyKind(record.GetDateTime(4), DateTimeKind.Utc)),
                record.GetString(7)) { GroupKey = record.GetString(5) };
        }
    }
}
