/*
 * Moves settings, a stored check date and folder or group change logs from the source database
 * into the target migration. ApplyStoredVersion and MigrateSettings take DynamicSettings by ref
 * and assign the result of AddSetting back to it, so the caller sees the added entries.
 * MigrateChangeLogs picks a branch by schema name and builds Change lists through
 * TryAddFolderChanges or ProcessTimelineGroup. Within one branch, a random sequence and a last
 * timeline item id are passed by ref, so each call continues from the values the previous call
 * left. MigrateFolderChanges adds changes for a timeline's folders that are not yet in the folder
 * id map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : IStartupService {
    #region Private Methods

    /// <summary>
    /// Copies the source's last check date into the settings under LastCheckDate.
    /// </summary>
    private void ApplyStoredVersion(ref DynamicSettings dynamicSettings, CancellationToken cancellationToken) {
        using var _ = s_logger.LogProfileDebug($"Migration {nameof(ApplyStoredVersion)} Ok");
        var storedValue = sourceDatabaseReader.GetSequenceValue(SettingKeys.SourceLastCheckDate, cancellationToken);

        // A null or zero value means no date was stored, and the settings are returned unchanged.
        if (storedValue == null || storedValue == 0) {
            return;
        }

        dynamicSettings = dynamicSettings.AddSetting(SettingKeys.LastCheckDate, storedValue.Value);
    }

    private void MigrateSettings(
        MigrationInfo migrationInfo,
        ref DynamicSettings dynamicSettings,
        CancellationToken cancellationToken
    ) {
        using var _ = s_logger.LogProfileDebug($"Migration {nameof(MigrateSettings)} Ok");
        // The tuple's first item is the highest settings id read, and the second item is the
        // settings themselves.
        var maxSettingsIdAndSettings = sourceDatabaseReader.GetSettings(migrationContext, migrationInfo, cancellationToken);
        var maxSettingsId = maxSettingsIdAndSettings.Item1;
        var settings = maxSettingsIdAndSettings.Item2;

        // With no settings, LastProcessedSettingsId is left as it was and nothing is added.
        if (!settings.Any()) {
            return;
        }

        migrationInfo.LastProcessedSettingsId = maxSettingsId;

        // First throws if no setting carries the template's name, although an empty list returns
        // earlier without error.
        var templateJsonRenamedFoldersKeyValuePair = settings.First(o => o.Name == Templates.JsonRenamedFoldersKeyValuePair.Name);

        // Except drops the template entry and also removes duplicates, since it returns distinct
        // elements by default equality.
        var oldData = settings.Except(new[] { templateJsonRenamedFoldersKeyValuePair }).ToArray();

        dynamicSettings = dynamicSettings.AddSetting(Templates.JsonRenamedFoldersKeyValuePair.Name, templateJsonRenamedFoldersKeyValuePair);
        dynamicSettings = dynamicSettings.AddSetting("OldRenamedFolderKeyValuePairs", oldData);
    }

    private Change[] MigrateChangeLogs(
        string schemaName,
        ChangeLogSchema changeLogSchema,
        Dictionary<int, int> sourceFolderIdsToNewFolderIdMap,
        Dictionary<int, int> sourceGroupIdsToNewGroupIdMap,
        Dictionary<int, string> sourceGroupsIdsToEventTimelineGroupIds,
        Dictionary<string, int> groupsHashToNewGroupIdMap,
        CancellationToken cancellationToken
    ) {
        using var _ = s_logger.LogProfileDebug($"Migration {nameof(MigrateChangeLogs)} Ok");
        // The comparison is ordinal and case-sensitive, and any other schema name falls through to
        // the empty result at the end.
        if (string.Equals(schemaName, ChangeLogSchemas.Document.Name)) {
            var folderTemplate = new {
                Keys = new[] {
                    DocumentFolderKeys.WebSites,
                    DocumentFolderKeys.Files
                }
            };

            // ToDictionary throws if two returned folders share a FolderId.
            var foldersById = sourceDatabaseReader
                .GetFolders(folderTemplate.Keys, cancellationToken)
                .ToDictionary(
                    o => o.FolderId
                );

            // Lists each template key that no read folder carries, as its display key. If only the
            // Files folder was read, for example, only the WebSites display key is reported.
            var missingFolderDisplayKeys = folderTemplate.Keys
                .Where(o => foldersById.Values.ToArray().All(og => og.Key != o))
                .Select(DocumentFolderKeys.GetDisplayKeyFromKeyHash)
                .ToArray();

            if (missingFolderDisplayKeys.Any()) {
                // Both built-in folders must exist in the source before any change is built.
                throw new Exception(
                    $"{string.Join(", ", missingFolderDisplayKeys)} folders not exist in Sql. Please import all of them from csv"
                );
            }

            List<Change> changeList = new();
            // Starts with no random sequence and an id of 0. The ref arguments let the second
            // folder continue from what the first call left.
            RandomSequence? randomSequence = null;
            int lastTimelineItemId = 0;
            // Folders are handled in template order, WebSites then Files. The check above
            // guarantees that First finds a match for each key.
            foreach (var documentFolder in folderTemplate.Keys.Select(o => foldersById.Values.First(og => og.Key == o))) {
                TryAddFolderChanges(
                    schemaName,
                    documentFolder.FolderId,
                    sourceFolderIdsToNewFolderIdMap,
                    foldersById,
                    changeList,
                    ref randomSequence,
                    ref lastTimelineItemId
                );
            }

            return changeList.ToArray();
        }

        if (string.Equals(schemaName, ChangeLogSchemas.ComputerUsage.Name)) {
            var groupTemplate = new {
                Keys = new[] {
                    ComputerUsageKeys.Active,
                    ComputerUsageKeys.Away,
                    ComputerUsageKeys.SessionLocked,
                    ComputerUsageKeys.PowerOff
                }
            };

            // ToDictionary throws if two returned groups share a GroupId.
            var groupsById = sourceDatabaseReader
                .GetGroups(groupTemplate.Keys, cancellationToken)
                .ToDictionary(
                    o => o.GroupId
                );

            // Same check as for document folders, applied to the four computer usage group keys.
            var missingGroupDisplayKeys = groupTemplate.Keys
                .Where(o => groupsById.Values.ToArray().All(og => og.Key != o))
                .Select(ComputerUsageKeys.GetDisplayKeyFromKeyHash)
                .ToArray();

            if (missingGroupDisplayKeys.Any()) {
                throw new Exception(
                    $"{string.Join(", ", missingGroupDisplayKeys)} folders not exist in Sql. Please import all of them from csv"
                );
            }

            List<Change> changeList = new();
            RandomSequence? randomSequence = null;
            int lastTimelineItemId = 0;

            // Only active groups whose source folder is in sourceFolderIdsToNewFolderIdMap are
            // kept, each folder once. If none qualify, the folder lookup is skipped and an empty
            // map is passed on.
            var folderIds = groupsById.Values
                .Where(o => o.IsActive())
                .Select(o => o.FolderId ?? 0)
                .Distinct()
                .Where(o => sourceFolderIdsToNewFolderIdMap.ContainsKey(o))
                .ToArray();

            Dictionary<int, SourceFolder> folders = new();

            if (folderIds.Any()) {
                // The map is keyed by the folder's id, the id through which groups find their
                // folder (FolderId).
                folders.AddRange(sourceDatabaseReader.GetFolders(folderIds, cancellationToken).ToDictionary(o => o.FolderId));
            }

            // Groups are handled in template order: Active, Away, SessionLocked, PowerOff. Each
            // call receives the same folder map and change list, and continues from the ref state
            // the previous call left.
            foreach (var computerUsageGroup in groupTemplate.Keys.Select(o => groupsById.Values.First(og => og.Key == o))) {
                ProcessTimelineGroup(
                    schemaName,
                    changeLogSchema,
                    computerUsageGroup.GroupId,
                    sourceFolderIdsToNewFolderIdMap,
                    sourceGroupIdsToNewGroupIdMap,
                    sourceGroupsIdsToEventTimelineGroupIds,
                    groupsById,
                    folders,
                    changeList,
                    groupsHashToNewGroupIdMap,
                    ref randomSequence,
                    ref lastTimelineItemId
                );
            }

            return changeList.ToArray();
        }

        // A schema that is neither Document nor ComputerUsage produces no changes.
        return new Change[] { };
    }

    /// <summary>
    /// randomSequence and lastTimelineItemId arrive by value, so the caller supplies the state left
    /// by earlier migration steps.
    /// </summary>
    private Change[] MigrateFolderChanges(
        string schemaName,
        int timelineId,
        Dictionary<int, int> sourceFolderIdsToNewFolderIdMap,
        RandomSequence? randomSequence,
        int lastTimelineItemId,
        CancellationToken cancellationToken
    ) {
        using var _ = s_logger.LogProfileDebug($"Migration {nameof(MigrateFolderChanges)} Ok");
        // Reads every folder of the timeline. The array is iterated below and filtered again on
        // each pass.
        var sourceFolders = sourceDatabaseReader.GetFolders(timelineId, cancellationToken).ToArray();

        // Keeps the distinct folder ids that are not yet in the map. For example, with folders 3,
        // 5, 5 and 8 and a map holding 5, the result is 3 and 8.
        var filteredFolders = sourceFolders
            .Select(o => o.FolderId)
            .Distinct()
            .Where(o => !sourceFolderIdsToNewFolderIdMap.ContainsKey(o))
            .ToArray();

        // If every folder of the timeline was emitted before (as a built-in folder), no changes
        // are produced at all.
        if (!filteredFolders.Any()) {
            return new Change[] { };
        }

        List<Change> changeList = new();

        // Every source folder is visited. The lookup passed in keeps only the folders not emitted
        // before, and it is rebuilt on each iteration; an emitted folder resolves through the id
        // map. The random sequence and the fallback id here are local copies, so changes to them
        // do not reach the caller.
        foreach (var sourceFolder in sourceFolders) {
            TryAddFolderChanges(
                schemaName,
                sourceFolder.FolderId,
                sourceFolderIdsToNewFolderIdMap,
                sourceFolders.Where(o => filteredFolders.Contains(o.FolderId)).ToDictionary(o => o.FolderId),
                changeList,
                ref randomSequence,
                ref lastTimelineItemId
            );
        }

        // Changes are returned in the order the source folders were read.
        return changeList.ToArray();
    }

    #endregion
}
