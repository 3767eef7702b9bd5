using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

/// <summary>
/// Forwarders that the change-log step calls under other names; each hands on to the member of
/// the service or of the target store that does the work.
/// </summary>
internal partial class MigrationStartupService : IStartupService
{
    private static ChangeLogSchema FindSchema(string schemaName)
    {
        return ChangeLogSchemas.All.FirstOrDefault(schema => schema.Name == schemaName) ?? new ChangeLogSchema(schemaName);
    }

    internal static class SqlChangeLogQuery
    {
        internal static Task<SqlChangeLog> Load(TargetCoreDatabase database, IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
            => database.GetChangeLogAsync(transaction, changeLogKey, cancellationToken);
    }

    internal static class ChangeLogReader
    {
        internal static Change[] Read(MigrationStartupService owner, string schemaName, string timelineKey, Dictionary<int, int> folderIdMap, Dictionary<int, int> groupIdMap, Dictionary<int, string> eventTimelineGroupIds, Dictionary<string, int> groupHashMap, CancellationToken cancellationToken)
            => owner.MigrateChangeLogs(schemaName, FindSchema(schemaName), folderIdMap, groupIdMap, eventTimelineGroupIds, groupHashMap, cancellationToken);
    }

    internal static class ChangeLogWriter
    {
        internal static Change[] Write(MigrationStartupService owner, string schemaName, int timelineId, Dictionary<int, int> folderIdMap, RandomSequence lastSequence, int lastItemId, CancellationToken cancellationToken)
            => owner.MigrateFolderChanges(schemaName, timelineId, folderIdMap, lastSequence, lastItemId, cancellationToken);
    }

    internal static class ActivityBatchSource
    {
        /// <summary>
        /// The timeline's activities, each with the id of its group: the group with the activity's
        /// group key in one of the timeline's folders, else the first group with that key.
        /// </summary>
        internal static IEnumerable<SourceActivity> Read(SourceDatabaseReader reader, int timelineId, CancellationToken cancellationToken)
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

    internal static class ActivityImporter
    {
        internal static Change[] Import(MigrationStartupService owner, string schemaName, string timelineKey, SourceActivity[] activities,
            Dictionary<int, int> folderIdMap, Dictionary<int, int> groupIdMap, Dictionary<int, int> groupListIdMap,
            Dictionary<int, string> eventTimelineGroupIds, Dictionary<string, int> groupHashMap, Dictionary<string, int> groupListHashMap,
            Dictionary<int, int> activityIdMap, RandomSequence lastSequence, int lastItemId, CancellationToken cancellationToken)
            => owner.CollectActivityChanges(timelineKey, FindSchema(schemaName), activities, folderIdMap, groupIdMap, groupListIdMap,
                eventTimelineGroupIds, groupHashMap, groupListHashMap, activityIdMap, lastSequence, lastItemId, cancellationToken);
    }

    internal static class ChangeLogSqlQuery
    {
        internal static Task<Tuple<int, int>> InsertAsync(MigrationStartupService owner, IDatabaseTransaction transaction, ConcurrentQueue<Change> queue, int offset, int batchSize, string changeLogKey, bool flushAll, CancellationToken cancellationToken)
            => owner.MigrateChangesAsync(offset, queue, batchSize, flushAll, transaction, changeLogKey, cancellationToken);

        internal static Task<Tuple<int, int>> ExecuteAsync(MigrationStartupService owner, IDatabaseTransaction transaction, ConcurrentQueue<Change> queue, int offset, int batchSize, string changeLogKey, bool flushAll, CancellationToken cancellationToken)
            => InsertAsync(owner, transaction, queue, offset, batchSize, changeLogKey, flushAll, cancellationToken);
    }

    internal static class TimelineEntryWriter
    {
        internal static Task<SqlChangeLog> WriteAsync(TargetCoreDatabase database, IDatabaseTransaction transaction, SqlChangeLog changeLog, CancellationToken cancellationToken)
            => database.UpdateChangeLogAsync(transaction, changeLog, cancellationToken);
    }

    internal static class ChangeLogQueryBuilder
    {
        internal static Task ExecuteAsync(TargetCoreDatabase database, IDatabaseTransaction transaction, string sequenceName, int value, CancellationToken cancellationToken)
            => database.SetSequenceAsync(transaction, sequenceName, value, cancellationToken);
    }
}
