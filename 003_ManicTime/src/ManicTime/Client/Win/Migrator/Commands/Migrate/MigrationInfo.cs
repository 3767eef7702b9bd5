/*
 * Holds the shared, mutable state of one migration run: source server ids mapped to target server
 * id strings, source timeline ids mapped to target view timelines and to target timeline keys, the
 * primary source server and the last processed settings id. The constructor creates the two
 * backing dictionaries empty, and callers fill them through the exposed references.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public class MigrationInfo
    {
        readonly Dictionary<int, string> sourceServerIdToTargetServerIdMap;

        public Dictionary<int, string> SourceServerIdToTargetServerIdMap => sourceServerIdToTargetServerIdMap;


        int? primarySourceServerId;

        /// <summary>
        /// Outside code can change this only through SetPrimaryServer. Null is accepted.
        /// </summary>
        public int? PrimarySourceServerId
        {
            get { return primarySourceServerId; }
            private set { primarySourceServerId = value; }
        }

        readonly Dictionary<int, Target.Core.ViewTimeline> sourceTimelineIdToTargetTimelineMap;
        public Dictionary<int, Target.Core.ViewTimeline> SourceTimelineIdToTargetTimelineMap => sourceTimelineIdToTargetTimelineMap;

        public int LastProcessedSettingsId { get; set; }

        /// <summary>
        /// The key of the target timeline (and of its change log) of each paired source timeline.
        /// </summary>
        public Dictionary<int, string> SourceTimelineIdAndTimelineKeyInfo { get; } = new Dictionary<int, string>();

        /// <summary>
        /// This returns the dictionary's live Values collection, so timelines added later appear
        /// here too.
        /// </summary>
        public IEnumerable<Target.Core.ViewTimeline> ViewTimelines => sourceTimelineIdToTargetTimelineMap.Values;

        public MigrationInfo()
        {
            this.sourceTimelineIdToTargetTimelineMap = new Dictionary<int, Target.Core.ViewTimeline>();
            this.sourceServerIdToTargetServerIdMap = new Dictionary<int, string>();
        }

        public void SetPrimaryServer(int? primarySourceServerId)
        {
            this.PrimarySourceServerId = primarySourceServerId;
        }
    }
}
