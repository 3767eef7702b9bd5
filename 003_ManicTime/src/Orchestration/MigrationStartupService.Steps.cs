/*
 * Migration steps of MigrationStartupService and the change-log items built while migrating.
 * PrepareAsync picks the primary server. MigrateAsync runs the data, tag source, QuickBooks
 * settings and recent-search steps in sequence. MigrateActivitiesAsync writes one change log per
 * mapped timeline, each in its own transaction, with a single activity id map shared across
 * timelines. ProcessTimelineGroup and the Create helpers turn source folders, groups, group lists
 * and activities into EntityValues, and each new Change is numbered from a shared, incremented
 * item id and an advancing RandomSequence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

/// <summary>
/// The steps of the migration that the start of the service calls in order, and the change-log
/// items its activity step builds.
/// </summary>
internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Static, so all instances share one logger.
    /// </summary>
    private static readonly ProfileLogger s_logger = new ProfileLogger();

    /// <summary>
    /// The carried source server (one with a URL) of the lowest id is the primary one; a source
    /// without such a server has none.
    /// </summary>
    private Task PrepareAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        // Servers are tried in ascending id order. The first one for which IsServerSettingsMissing
        // is false, judged on its URL alone, becomes primary.
        var primaryServer = sourceDatabaseReader.GetServers(cancellationToken)
            .OrderBy(server => server.ServerId)
            .FirstOrDefault(server => !DelegateCache.Instance.IsServerSettingsMissing(new SettingsServerDto { Url = server.Url }));
        // With no such server, a null primary is recorded.
        migrationInfo.SetPrimaryServer(primaryServer?.ServerId);
        // Does no asynchronous work, so it returns an already completed task.
        return Task.FromResult(true);
    }

    private async Task MigrateAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        // Each step starts only after the previous one has finished, and an exception stops all
        // later steps.
        await MigrateDataAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateTagSources(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateQuickBooksSettings(cancellationToken).ConfigureAwait(false);
        await MigrateRecentSearches(migrationInfo, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Each mapped timeline's change log is written in its own transaction, in timeline order, with
    /// one activity id map shared by all of them; the activity entity keys are indexed in the same
    /// transaction.
    /// </summary>
    private async Task MigrateActivitiesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        // Only timelines that have a target mapping are kept, and they are processed in the order
        // OrderTimelines returns.
        var sourceTimelines = OrderTimelines(sourceDatabaseReader.GetTimelines(cancellationToken)
                .Where(t => migrationInfo.SourceTimelineIdToTargetTimelineMap.ContainsKey(t.TimelineId)))
            .ToArray();
        var activityCounter = new TimelineActivityCounter { Owner = this, Token = cancellationToken };
        // All timelines are counted up front, so every change log receives both its own count and
        // the total.
        var activityCounts = sourceTimelines.Select(activityCounter.CountActivities).ToArray();
        var totalCount = activityCounts.Sum();
        // Shared across all timelines, so an activity id mapped while migrating one timeline is
        // visible to every later one.
        var activityIdMap = new Dictionary<int, int>();

        for (var i = 0; i < sourceTimelines.Length; i++)
        {
            // The key lookup throws if the source timeline has no entry in
            // SourceTimelineIdAndTimelineKeyInfo.
            var timeline = new Timeline
            {
                TimelineKey = migrationInfo.SourceTimelineIdAndTimelineKeyInfo[sourceTimelines[i].TimelineId],
                SchemaName = sourceTimelines[i].TypeName
            };
            // One transaction per timeline, so a failure in a later timeline leaves earlier
            // timelines committed.
            using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                var result = await MigrateChangeLogAsync(timeline, transaction, cancellationToken, activityCounts[i], totalCount, sourceTimelines[i], activityIdMap).ConfigureAwait(false);
                // A null result means there are no entity keys to index, but the transaction is
                // still committed.
                if (result != null)
                {
                    await changeLogEntityKeyIndex.AddAsync(transaction, result.Item2, cancellationToken).ConfigureAwait(false);
                }
                // Reached only if both writes succeeded, because an exception skips the commit.
                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// Every source server with a URL gets a new id and its settings are saved under that id.
    /// </summary>
    private async Task ImportServerAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        // ToArray reads all servers before the first save is awaited.
        foreach (var server in sourceDatabaseReader.GetServers(cancellationToken).ToArray())
        {
            var settingsServer = new SettingsServerDto
            {
                Url = server.Url,
                Username = server.Username,
                Password = server.Password,
                SyncTagsFromServer = server.SyncTagsFromServer
            };
            // A skipped server gets no entry in the server id map.
            if (DelegateCache.Instance.IsServerSettingsMissing(settingsServer))
            {
                continue;
            }

            // A new GUID is made on every run, so running the migration twice gives different
            // target ids.
            var targetServerId = Guid.NewGuid().ToString();
            migrationInfo.SourceServerIdToTargetServerIdMap[server.ServerId] = targetServerId;
            // Each server is saved by its own call, as a set holding the single name "Server/"
            // plus the new id.
            await settingsDatabase.SaveAsync(new DynamicSettings().With("Server/" + targetServerId, settingsServer), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Emits the group's folder (when it has one and it resolves) and the group itself, once per
    /// distinct group: a group whose identity was emitted before takes that group's new id.
    /// </summary>
    private bool ProcessTimelineGroup(
        string remoteStorageId,
        ChangeLogSchema sourceChangeLogSchema,
        int sourceGroupId,
        Dictionary<int, int> sourceFolderIdsToNewFolderIdMap,
        Dictionary<int, int> sourceGroupIdsToNewGroupIdMap,
        Dictionary<int, string> sourceGroupsIdsToEventTimelineGroupIds,
        Dictionary<int, SourceGroup> sourceGroups,
        Dictionary<int, SourceFolder> sourceFolders,
        List<Change> shortLogs,
        Dictionary<string, int> groupsHashToNewGroupIdMap,
        ref RandomSequence randomSequence,
        ref int lastTimelineItemId)
    {
        SourceGroup sourceGroup;
        // A group missing from sourceGroups has either been processed already, because it is
        // removed below, or never existed. Only the first case has a new id.
        if (!sourceGroups.TryGetValue(sourceGroupId, out sourceGroup))
        {
            // Same rule as for folders and group lists: already moved counts as present.
            return sourceGroupIdsToNewGroupIdMap.ContainsKey(sourceGroupId);
        }

        // If the folder cannot be added, the group is kept without it, so the FolderId lookup in
        // CreateChangeLogItemForSourceTimelineGroup never misses.
        if (sourceGroup.FolderId.HasValue
            && !TryAddFolderChanges(remoteStorageId, sourceGroup.FolderId.Value, sourceFolderIdsToNewFolderIdMap, sourceFolders, shortLogs, ref randomSequence, ref lastTimelineItemId))
        {
            sourceGroup = sourceGroup.WithoutFolder();
        }

        var groupChangeLogEntityValues = CreateChangeLogItemForSourceTimelineGroup(sourceGroup, sourceFolderIdsToNewFolderIdMap);
        // The identity column's value, turned into a key string, identifies duplicate groups.
        var hash = ToKeyString(groupChangeLogEntityValues[sourceChangeLogSchema.GetEntitySchema(EntityTypes.Group).IdentityColumnName]);
        // Removing the group sends any later call for the same id down the early path above.
        sourceGroups.Remove(sourceGroup.GroupId);
        sourceGroupsIdsToEventTimelineGroupIds[sourceGroup.GroupId] = hash;

        int existingId;
        // A duplicate identity maps to the group emitted earlier and adds no new change.
        if (groupsHashToNewGroupIdMap.TryGetValue(hash, out existingId))
        {
            sourceGroupIdsToNewGroupIdMap[sourceGroup.GroupId] = existingId;
            return true;
        }

        // The sequence and the item id both advance before the change is built. For example, when
        // lastTimelineItemId is 10, this group gets id 11.
        randomSequence = randomSequence.Next();
        ++lastTimelineItemId;
        var shortLog = TranslateLogItemToShortLog(randomSequence, EntityTypes.Group, lastTimelineItemId, groupChangeLogEntityValues);
        shortLogs.Add(shortLog);
        groupsHashToNewGroupIdMap[hash] = shortLog.EntityId;
        sourceGroupIdsToNewGroupIdMap[sourceGroup.GroupId] = shortLog.EntityId;
        return true;
    }

    private static EntityValues CreateChangeLogItemForTimelineFolder(string remoteStorageId, SourceFolder sourceFolder)
    {
        // A folder change carries only its key, display name and colour.
        var values = new EntityValues();
        values[EntityColumns.Key] = sourceFolder.Key;
        values[EntityColumns.Name] = sourceFolder.DisplayName;
        values[EntityColumns.Color] = sourceFolder.Color;
        return values;
    }

    private static EntityValues CreateChangeLogItemForSourceTimelineGroup(SourceGroup sourceGroup, Dictionary<int, int> sourceFolderIdsToNewFolderIdMap)
    {
        var values = new EntityValues();
        values[EntityColumns.Key] = sourceGroup.Key;
        values[EntityColumns.Name] = sourceGroup.DisplayName;
        values[EntityColumns.Color] = sourceGroup.Color;
        values[EntityColumns.SkipColor] = sourceGroup.SkipColor;
        values[EntityColumns.DeleteWhenNotUsed] = sourceGroup.DeleteWhenNotUsed;
        if (sourceGroup.FolderId.HasValue)
        {
            // The indexer throws if the folder has no new id. ProcessTimelineGroup removes folders
            // that could not be added before calling here.
            values[EntityColumns.FolderId] = sourceFolderIdsToNewFolderIdMap[sourceGroup.FolderId.Value];
        }
        // An empty id map is passed, so a group's text data has no activity ids to translate. Text
        // data values overwrite any column above that has the same name.
        foreach (var pair in SourceEntityTextDataHelper.GetMappedValuesFromTextData(sourceGroup.TextData, new Dictionary<int, int>()))
        {
            values[pair.Key] = pair.Value;
        }
        return values;
    }

    /// <summary>
    /// The list's identity is the array of its members' new group ids, in the list's order.
    /// </summary>
    private static EntityValues CreateChangeLogItemForSourceTimelineGroupList(SourceGroupList sourceGroupList, Dictionary<int, int> sourceGroupIdsToNewGroupIdMap)
    {
        var values = new EntityValues();
        // Members keep the list's order, and a member without a new id throws. For example,
        // GroupIds [5, 2] with the map 5→11, 2→12 give [11, 12].
        values[EntityColumns.GroupIds] = sourceGroupList.GroupIds.Select(id => sourceGroupIdsToNewGroupIdMap[id]).ToArray();
        values[EntityColumns.DeleteWhenNotUsed] = sourceGroupList.DeleteWhenNotUsed;
        // Colour is written only when the list has one.
        if (sourceGroupList.Color.HasValue)
        {
            values[EntityColumns.Color] = sourceGroupList.Color.Value;
        }
        return values;
    }

    /// <summary>
    /// Returns null for an activity whose group or group list has no new id.
    /// </summary>
    private static EntityValues CreateChangeLogItemForActivity(
        string remoteStorageId,
        SourceActivity sourceActivity,
        Dictionary<int, string> sourceGroupsIdsToEventTimelineGroupIds,
        Dictionary<int, int> sourceGroupIdsToNewGroupIdMap,
        Dictionary<int, int> sourceGroupListIdsToNewGroupListIdMap,
        Dictionary<int, int> sourceActivityIdsToNewActivityIdMap)
    {
        var values = new EntityValues();
        int newId;
        // An activity with neither a group nor a group list still gets a change.
        if (sourceActivity.GroupId.HasValue)
        {
            if (!sourceGroupIdsToNewGroupIdMap.TryGetValue(sourceActivity.GroupId.Value, out newId))
            {
                return null;
            }
            values[EntityColumns.GroupId] = newId;
        }
        if (sourceActivity.GroupListId.HasValue)
        {
            if (!sourceGroupListIdsToNewGroupListIdMap.TryGetValue(sourceActivity.GroupListId.Value, out newId))
            {
                return null;
            }
            values[EntityColumns.GroupListId] = newId;
        }
        values[EntityColumns.Name] = sourceActivity.DisplayName;
        values[EntityColumns.StartTime] = sourceActivity.StartTime;
        values[EntityColumns.EndTime] = sourceActivity.EndTime;
        // Ids found in the activity's text data are translated through the activity id map shared
        // across timelines.
        foreach (var pair in SourceEntityTextDataHelper.GetMappedValuesFromTextData(sourceActivity.TextData, sourceActivityIdsToNewActivityIdMap))
        {
            values[pair.Key] = pair.Value;
        }
        return values;
    }

    private static Change TranslateLogItemToShortLog(RandomSequence randomSequence, string entityType, int entityId, EntityValues values)
    {
        // The item id serves as both the change id and the entity id.
        return new Change
        {
            Id = entityId,
            EntityId = entityId,
            EntityType = entityType,
            RandomSequence = randomSequence,
            Values = values
        };
    }

    /// <summary>
    /// Column names of the change-log items; Key and GroupIds are the identity columns of the
    /// schemas.
    /// </summary>
    private static class EntityColumns
    {
        public const string Key = "Key";
        public const string Name = "Name";
        public const string Color = "Color";
        public const string SkipColor = "SkipColor";
        public const string DeleteWhenNotUsed = "DeleteWhenNotUsed";
        public const string FolderId = "FolderId";
        public const string GroupId = "GroupId";
        public const string GroupListId = "GroupListId";
        public const string GroupIds = "GroupIds";
        public const string StartTime = "StartTime";
        public const string EndTime = "EndTime";
    }

    /// <summary>
    /// Debug-level profile scopes of the settings and change-log steps.
    /// </summary>
    private sealed class ProfileLogger
    {
        public IDisposable LogProfileDebug(string message)
        {
            var stopwatch = Stopwatch.StartNew();
            // The stopwatch starts at this call, and each Dispose writes the message with the
            // elapsed milliseconds. Debug.WriteLine writes only in debug builds.
            return new ProfileScope(() => Debug.WriteLine(message + " " + stopwatch.ElapsedMilliseconds + " ms"));
        }

        private sealed class ProfileScope : IDisposable
        {
            private readonly Action onDispose;

            public ProfileScope(Action onDispose)
            {
                this.onDispose = onDispose;
            }

            /// <summary>
            /// Every call writes again, so disposing twice writes two lines.
            /// </summary>
            public void Dispose() => onDispose();
        }
    }
}
