using System;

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
    }
}
