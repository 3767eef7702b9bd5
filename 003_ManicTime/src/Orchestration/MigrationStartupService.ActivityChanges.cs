/*
 * Turns a batch of source activities into change-log entries, putting the folder, group and
 * group-list changes each activity depends on ahead of the activity's own change.
 * CollectActivityChanges first bulk-loads only the group lists, groups and folders whose source
 * IDs are not yet in the caller's ID maps. It then walks the activities in order, adding
 * dependency changes through ProcessTimelineGroup and TryAddGroupChanges before building each
 * activity change. The ID maps, hash maps, random sequence and last timeline item id are shared
 * state: every emitted change advances the sequence and the id, and its new entity id is written
 * back so later activities reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Oblatix.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Monitoring;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Returns the changes in emission order and mutates the caller's maps; randomSequence and
    /// lastTimelineItemId are copies here but are passed by ref to the helpers, so their advances
    /// carry through the loop.
    /// </summary>
    private Change[] CollectActivityChanges(
        string remoteStorageId,
        ChangeLogSchema sourceChangeLogSchema,
        SourceActivity[] sourceActivities,
        Dictionary<int, int> sourceFolderIdsToNewFolderIdMap,
        Dictionary<int, int> sourceGroupIdsToNewGroupIdMap,
        Dictionary<int, int> sourceGroupListIdsToNewGroupListIdMap,
        Dictionary<int, string> sourceGroupsIdsToEventTimelineGroupIds,
        Dictionary<string, int> groupsHashToNewGroupIdMap,
        Dictionary<string, int> groupListHashesToNewGroupListIdMap,
        Dictionary<int, int> sourceActivityIdsToNewActivityIdMap,
        RandomSequence randomSequence,
        int lastTimelineItemId,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Group lists are loaded before groups because their member group IDs feed into
        // sourceGroupIds; lists already mapped by earlier batches are not reloaded.
        var sourceGroupListIds = sourceActivities
            .Where(a => a.GroupListId.HasValue)
            .Select(a => a.GroupListId.Value)
            .Distinct()
            .Where(id => !sourceGroupListIdsToNewGroupListIdMap.ContainsKey(id))
            .ToArray();
        var sourceGroupLists = new Dictionary<int, SourceGroupList>();
        if (sourceGroupListIds.Any())
        {
            // Only lists the reader actually returns end up in the dictionary, keyed by their own
            // GroupListId.
            EnumerableHelper.Each(
                this.sourceDatabaseReader.GetGroupLists(sourceGroupListIds, cancellationToken),
                groupList => sourceGroupLists[groupList.GroupListId] = groupList);
            // Lists the reader did not return are only logged here; activities referencing them
            // later fail in TryAddGroupChanges, because those IDs are neither loaded nor mapped,
            // and so are skipped.
            var missingGroupListIds = sourceGroupListIds
                .Where(id => !sourceGroupLists.ContainsKey(id))
                .ToArray();
            if (missingGroupListIds.Any())
            {
                GeneralMonitor.Log(StringTable.Get(12137) + string.Join(StringTable.Get(11936), missingGroupListIds) + StringTable.Get(11941));
            }
        }

        cancellationToken.ThrowIfCancellationRequested();

        // Combines direct activity groups with members of the loaded lists, e.g. activity group 5
        // and a list holding 5 and 7 give {5, 7}, minus any already mapped.
        var sourceGroupIds = sourceActivities
            .Where(a => a.GroupId.HasValue)
            .Select(a => a.GroupId.Value)
            .Concat(sourceGroupLists.Values.SelectMany(groupList => groupList.GroupIds))
            .Distinct()
            .Where(id => !sourceGroupIdsToNewGroupIdMap.ContainsKey(id))
            .ToArray();
        var sourceGroups = new Dictionary<int, SourceGroup>();
        if (sourceGroupIds.Any())
        {
            EnumerableHelper.Each(
                this.sourceDatabaseReader.GetGroups(sourceGroupIds, cancellationToken),
                group => sourceGroups[group.GroupId] = group);
            var missingGroupIds = sourceGroupIds
                .Where(id => !sourceGroups.ContainsKey(id))
                .ToArray();
            if (missingGroupIds.Any())
            {
                GeneralMonitor.Log(StringTable.Get(11921) + string.Join(StringTable.Get(11936), missingGroupIds) + StringTable.Get(11941));
            }
        }

        cancellationToken.ThrowIfCancellationRequested();

        // Folders come only from groups loaded in this batch; groups already mapped contribute no
        // folder lookups.
        var sourceFolderIds = sourceGroups.Values
            .Where(g => g.FolderId.HasValue)
            .Select(g => g.FolderId.Value)
            .Distinct()
            .Where(id => !sourceFolderIdsToNewFolderIdMap.ContainsKey(id))
            .ToArray();
        var sourceFolders = new Dictionary<int, SourceFolder>();
        if (sourceFolderIds.Any())
        {
            EnumerableHelper.Each(
                this.sourceDatabaseReader.GetFolders(sourceFolderIds, cancellationToken),
                folder => sourceFolders[folder.FolderId] = folder);
            var missingFolderIds = sourceFolderIds
                .Where(id => !sourceFolders.ContainsKey(id))
                .ToArray();
            if (missingFolderIds.Any())
            {
                GeneralMonitor.Log(StringTable.Get(11945) + string.Join(StringTable.Get(11936), missingFolderIds) + StringTable.Get(11941));
            }
        }

        var shortLogs = new List<Change>();

        // Dependency changes are appended before the activity change, so within the result a
        // folder or group always precedes the activity that uses it.
        for (var i = 0; i < sourceActivities.Length; i++)
        {
            var sourceActivity = sourceActivities[i];
            var sourceGroupId = sourceActivity.GroupId;
            if (sourceGroupId.HasValue)
            {
                // If the activity's group cannot be resolved, the activity is dropped and no
                // activity change is emitted for it.
                if (!ProcessTimelineGroup(
                    remoteStorageId,
                    sourceChangeLogSchema,
                    sourceGroupId.Value,
                    sourceFolderIdsToNewFolderIdMap,
                    sourceGroupIdsToNewGroupIdMap,
                    sourceGroupsIdsToEventTimelineGroupIds,
                    sourceGroups,
                    sourceFolders,
                    shortLogs,
                    groupsHashToNewGroupIdMap,
                    ref randomSequence,
                    ref lastTimelineItemId))
                {
                    continue;
                }
            }

            // Group lists are handled after the single group, so both maps are filled before the
            // activity entry is built.
            var groupListId = sourceActivity.GroupListId;
            if (groupListId.HasValue)
            {
                if (!this.TryAddGroupChanges(
                    remoteStorageId,
                    sourceChangeLogSchema,
                    groupListId.Value,
                    sourceFolderIdsToNewFolderIdMap,
                    sourceGroupIdsToNewGroupIdMap,
                    sourceGroupListIdsToNewGroupListIdMap,
                    sourceGroupsIdsToEventTimelineGroupIds,
                    sourceGroupLists,
                    sourceGroups,
                    sourceFolders,
                    shortLogs,
                    groupsHashToNewGroupIdMap,
                    groupListHashesToNewGroupListIdMap,
                    ref randomSequence,
                    ref lastTimelineItemId))
                {
                    continue;
                }
            }

            // Built from the maps filled above; a null result drops the activity without consuming
            // a sequence step or an item id.
            var changeLogEntityValues = CreateChangeLogItemForActivity(
                remoteStorageId,
                sourceActivity,
                sourceGroupsIdsToEventTimelineGroupIds,
                sourceGroupIdsToNewGroupIdMap,
                sourceGroupListIdsToNewGroupListIdMap,
                sourceActivityIdsToNewActivityIdMap);

            if (changeLogEntityValues == null)
            {
                continue;
            }

            // Each emitted change takes the next sequence value and the next id, e.g.
            // lastTimelineItemId 10 becomes 11 for this activity.
            randomSequence = randomSequence.Next();
            ++lastTimelineItemId;
            var shortLog = TranslateLogItemToShortLog(
                randomSequence, EntityTypes.Activity, lastTimelineItemId, changeLogEntityValues);
            shortLogs.Add(shortLog);
            // The source-to-new activity mapping is recorded only for the Application schema,
            // compared case-insensitively; other schemas still emit the change.
            if (sourceChangeLogSchema.Name.ToLowerInvariant() != ChangeLogSchemas.Application.Name.ToLowerInvariant())
            {
                continue;
            }

            sourceActivityIdsToNewActivityIdMap[sourceActivity.ActivityId] = shortLog.EntityId;
        }

        return shortLogs.ToArray();
    }

    /// <summary>
    /// Returns true when the list is usable by the activity, either newly emitted, deduplicated
    /// against an identical list, or mapped in an earlier batch.
    /// </summary>
    private bool TryAddGroupChanges(
        string remoteStorageId,
        ChangeLogSchema sourceChangeLogSchema,
        int sourceGroupListId,
        Dictionary<int, int> sourceFolderIdsToNewFolderIdMap,
        Dictionary<int, int> sourceGroupIdsToNewGroupIdMap,
        Dictionary<int, int> sourceGroupListIdsToNewGroupListIdMap,
        Dictionary<int, string> sourceGroupsIdsToEventTimelineGroupIds,
        Dictionary<int, SourceGroupList> sourceGroupLists,
        Dictionary<int, SourceGroup> sourceGroups,
        Dictionary<int, SourceFolder> sourceFolders,
        List<Change> shortLogs,
        Dictionary<string, int> groupsHashToNewGroupIdMap,
        Dictionary<string, int> groupListHashesToNewGroupListIdMap,
        ref RandomSequence randomSequence,
        ref int lastTimelineItemId)
    {
        SourceGroupList sourceGroupList;
        // A list absent from the loaded set is either already mapped, because it was excluded at
        // load or removed below, or was missing from the source, in which case this returns false.
        if (!sourceGroupLists.TryGetValue(sourceGroupListId, out sourceGroupList))
        {
            return sourceGroupListIdsToNewGroupListIdMap.ContainsKey(sourceGroupListId);
        }

        // Every member group must resolve; the first failure aborts the list and the activity.
        foreach (var sourceGroupId in sourceGroupList.GroupIds)
        {
            if (!ProcessTimelineGroup(
                remoteStorageId,
                sourceChangeLogSchema,
                sourceGroupId,
                sourceFolderIdsToNewFolderIdMap,
                sourceGroupIdsToNewGroupIdMap,
                sourceGroupsIdsToEventTimelineGroupIds,
                sourceGroups,
                sourceFolders,
                shortLogs,
                groupsHashToNewGroupIdMap,
                ref randomSequence,
                ref lastTimelineItemId))
            {
                return false;
            }
        }

        // Built after the loop so the entity values can read the new group IDs just written to
        // sourceGroupIdsToNewGroupIdMap.
        EntityValues listChangeLogEntityValues = CreateChangeLogItemForSourceTimelineGroupList(
            sourceGroupList,
            sourceGroupIdsToNewGroupIdMap);

        // The hash is the identity column's int array joined with a string-table separator, so two
        // source lists mapping to the same new group IDs in the same order produce the same hash.
        string hash = string.Join(
            StringTable.Get(12132),
            listChangeLogEntityValues.GetValue<int[]>(
                sourceChangeLogSchema.GetEntitySchema(EntityTypes.GroupList).IdentityColumnName));

        // A list whose hash was already emitted reuses that entity id and emits no change.
        if (groupListHashesToNewGroupListIdMap.ContainsKey(hash))
        {
            int existingId = groupListHashesToNewGroupListIdMap[hash];
            // Removing the list makes later activities with the same list take the early mapped
            // path and return true.
            sourceGroupLists.Remove(sourceGroupList.GroupListId);
            sourceGroupListIdsToNewGroupListIdMap[sourceGroupList.GroupListId] = existingId;
            return true;
        }

        // Same advance as for activities: one sequence step and one new item id per emitted list.
        randomSequence = randomSequence.Next();
        lastTimelineItemId++;
        Change shortLog = TranslateLogItemToShortLog(
            randomSequence, EntityTypes.GroupList, lastTimelineItemId, listChangeLogEntityValues);
        shortLogs.Add(shortLog);
        groupListHashesToNewGroupListIdMap[hash] = shortLog.EntityId;
        sourceGroupLists.Remove(sourceGroupList.GroupListId);
        sourceGroupListIdsToNewGroupListIdMap[sourceGroupList.GroupListId] = shortLog.EntityId;

        return true;
    }

    /// <summary>
    /// Same pattern as TryAddGroupChanges for folders: emit one change, then remove the folder from
    /// the pending map and record its new id so repeat lookups succeed through the map.
    /// </summary>
    private static bool TryAddFolderChanges(
        string remoteStorageId,
        int sourceFolderId,
        Dictionary<int, int> sourceFolderIdsToNewFolderIdMap,
        Dictionary<int, SourceFolder> sourceFoldersMap,
        List<Change> shortLogs,
        ref RandomSequence randomSequence,
        ref int lastTimelineItemId)
    {
        SourceFolder sourceFolder;
        // Not pending means success only if an earlier call or batch already mapped the folder.
        if (!sourceFoldersMap.TryGetValue(sourceFolderId, out sourceFolder))
        {
            return sourceFolderIdsToNewFolderIdMap.ContainsKey(sourceFolderId);
        }

        randomSequence = randomSequence.Next();
        ++lastTimelineItemId;
        Change shortLog = TranslateLogItemToShortLog(
            randomSequence,
            EntityTypes.Folder,
            lastTimelineItemId,
            CreateChangeLogItemForTimelineFolder(remoteStorageId, sourceFolder));
        shortLogs.Add(shortLog);
        sourceFoldersMap.Remove(sourceFolder.FolderId);
        sourceFolderIdsToNewFolderIdMap[sourceFolder.FolderId] = shortLog.EntityId;

        return true;
    }

    /// <summary>
    /// Returns null when the entity type's schema has no identity column; otherwise the key
    /// combines type, identity value, the sequence's storage id and the entity id.
    /// </summary>
    public static EntityKeyItem CreateEntityKey(Change changeLog, ChangeLogSchema schema)
    {
        var identityColumnName = schema
            .GetEntitySchema(changeLog.EntityType)
            .IdentityColumnName;

        return identityColumnName == null
            ? null
            : new EntityKeyItem(
                changeLog.EntityType,
                ToKeyString(changeLog.Values[identityColumnName]),
                changeLog.RandomSequence.StorageId,
                changeLog.EntityId);
    }

    /// <summary>
    /// Formats with the invariant culture so keys do not vary by machine locale, e.g. 1.5 always
    /// becomes "1.5".
    /// </summary>
    private static string ToKeyString(object item)
    {
        return FormattableString.Invariant($@"{item}");
    }
}
