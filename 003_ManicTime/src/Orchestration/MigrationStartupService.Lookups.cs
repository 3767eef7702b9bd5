using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

/// <summary>
/// The look-ups of the change-log step: a timeline's schema by its name, and a timeline's
/// activities with the ids of their groups.
/// </summary>
internal partial class MigrationStartupService : IStartupService
{
    private static ChangeLogSchema FindSchema(string schemaName)
    {
        return ChangeLogSchemas.All.FirstOrDefault(schema => schema.Name == schemaName) ?? new ChangeLogSchema(schemaName);
    }

    /// <summary>
    /// The timeline's activities, each with the id of its group: the group with the activity's
    /// group key in one of the timeline's folders, else the first group with that key.
    /// </summary>
    private static IEnumerable<SourceActivity> ReadActivitiesWithGroupIds(SourceDatabaseReader reader, int timelineId, CancellationToken cancellationToken)
    {
        var folderIds = new HashSet<int>(reader.GetFolders(timelineId, cancellationToken).Select(folder => folder.FolderId));
        var groupIds = new Dictionary<string, int?>();
        foreach (var activity in reader.GetActivities(timelineId, cancellationToken))
        {
            int? groupId = null;
            if (activity.GroupKey != null && !groupIds.TryGetValue(activity.GroupKey, out groupId))
            {
                var groups = reader.GetGroups(new[] { activity.GroupKey }, cancellationToken).ToArray();
                groupId = groupIds[activity.GroupKey] = (groups.FirstOrDefault(group => group.FolderId.HasValue && folderIds.Contains(group.FolderId.Value))
                    ?? groups.FirstOrDefault())?.GroupId;
            }

            yield return new SourceActivity(activity.ActivityId, activity.DisplayName, groupId, activity.GroupListId,
                activity.StartTime, activity.EndTime, activity.TextData);
        }
    }
}
