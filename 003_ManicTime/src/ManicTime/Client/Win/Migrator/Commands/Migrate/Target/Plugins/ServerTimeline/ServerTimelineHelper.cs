/*
 * Rewrites a server timeline's source address to point at its migrated target timeline, returning
 * false and leaving the address unchanged when any check fails.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using System.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline
{
    public static class ServerTimelineHelper
    {
        public static bool MigrateTargetValues(SourceTimeline sourceTimeline,
            out string timelineKey, out string sourceAddress,
            MigrationInfo migrationInfo)
        {
            timelineKey = null;

            sourceAddress = sourceTimeline.SourceAddress;

            // The address must have exactly three comma-separated parts, and the first must be a
            // source timeline id known to MigrationInfo.
            var split = sourceAddress.Split(',');

            if (split.Length != 3)
            {
                return false;
            }

            if (!int.TryParse(split[0], out int sourceTimelineId))
            {
                return false;
            }

            if (!migrationInfo.SourceTimelineIdAndTimelineKeyInfo
                .TryGetValue(sourceTimelineId, out var targetTimelineKey))
            {
                return false;
            }

            var sourceTimelineKey = split[1];

            timelineKey = sourceTimelineKey;

            // A key already used by a view timeline fails, though timelineKey stays set.
            if (migrationInfo.ViewTimelines.Any(x => x.TimelineKey == sourceTimelineKey))
            {
                return false;
            }

            // Example: "5,abc,x" with id 5 mapped to "T1" becomes "T1,abc", and the third part is
            // dropped.
            sourceAddress = $"{targetTimelineKey},{timelineKey}";

            return true;
        }
    }
}
