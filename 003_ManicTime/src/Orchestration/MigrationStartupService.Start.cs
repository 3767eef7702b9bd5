/*
 * Runs a one-time startup migration from an old source database into the new client. It copies
 * core settings and the environment document first, then prepares one shared MigrationInfo, loads
 * timelines, migrates and imports server data, and sets MigrationResult.Completed at the end. Two
 * small nested classes hold a service with its token, or a timeline, so their methods need only
 * one argument. DelegateCache keeps static delegate fields bound to a single Instance;
 * OrderTimelines shows how they are filled on first use and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : IStartupService
{
    async Task<StartupServiceStartResult> IStartupService.StartAsync(CancellationToken cancellationToken)
    {
        // One MigrationInfo object is handed to the four later steps, so they all work on the same
        // instance; MigrateCoreAsync does not receive it.
        var migrationInfo = new MigrationInfo();

        // Order matters: core settings, including the instance name, are written before any step
        // that reads migration info or timelines, and completion is flagged only after every step
        // returns without throwing.
        await MigrateCoreAsync(cancellationToken).ConfigureAwait(false);
        await PrepareAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await LoadTimelinesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await ImportServerAsync(migrationInfo, cancellationToken).ConfigureAwait(false);

        // This line is reached only when no step throws; an exception or a cancellation leaves
        // StartAsync before Completed is set here.
        MigrationResult.Completed = true;

        return StartupServiceStartResult.Success;
    }

    /// <summary>
    /// Stopping does nothing and returns an already completed task.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }

    private async Task MigrateCoreAsync(CancellationToken cancellationToken)
    {
        // The using block closes the trace block on every exit, including the early return below
        // and any exception.
        using (Trace.Block(StringTable.Get(12122)))
        {
            var databaseSettings = sourceDatabaseReader.GetDatabaseSettings(cancellationToken);

            // Without source settings the method skips both the instance-name setting and the
            // environment document, but StartAsync still runs the later steps.
            if (databaseSettings == null)
            {
                MigratorConsoleWriter.Write(new ConsoleEntry.Info("No source settings found. Skipping."));
                return;
            }

            // The instance name is copied to a setting only when the old install's name is known
            // not to be the default, or when that is unknown and the name equals the new default
            // data directory; otherwise the new client keeps its own.
            if (!string.IsNullOrEmpty(databaseSettings.InstanceName)
                && (databaseSettings.IsDefaultInstanceName == false
                    || (databaseSettings.IsDefaultInstanceName == null
                        && string.Equals(databaseSettings.InstanceName, AppPaths.GetDefault().DataDirectory))))
            {
                // The updater is disposed after the save, and also when SaveAsync throws; the
                // exception then propagates to StartAsync.
                using (var settingsUpdater = await globalAppSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false))
                {
                    settingsUpdater.SetValue(StringTable.Get(12076), databaseSettings.InstanceName);
                    await settingsUpdater.SaveAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            // The environment document, carrying the source database's id, is created in its own
            // transaction.
            using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                await targetCoreDatabase.CreateEnvironmentDocumentAsync(transaction, databaseSettings.DatabaseId, cancellationToken).ConfigureAwait(false);
                // Commit runs only after the document has been created; if creation throws, the
                // transaction is disposed without being committed.
                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// Sorts by GetApplicationTimelineStatus, then by TimelineIdKey as a tie-breaker. Each delegate
    /// is created once and kept in a static field, so later calls reuse it.
    /// </summary>
    private static IEnumerable<SourceTimeline> OrderTimelines(IEnumerable<SourceTimeline> timelines)
    {
        // OrderBy and ThenBy are deferred, so the keys are computed when the result is enumerated.
        // For example, timelines with statuses 2, 1 and 1 come out with the two status-1 timelines
        // first, ordered between themselves by TimelineIdKey.
        return timelines
            .OrderBy(DelegateCache.TimelineKey ?? (DelegateCache.TimelineKey = DelegateCache.Instance.GetApplicationTimelineStatus))
            .ThenBy(DelegateCache.TimelineSecondaryKey ?? (DelegateCache.TimelineSecondaryKey = DelegateCache.Instance.TimelineIdKey));
    }

    /// <summary>
    /// Both fields must be set before CountActivities is called; a null Owner makes it throw
    /// NullReferenceException.
    /// </summary>
    internal sealed class TimelineActivityCounter
    {
        public MigrationStartupService Owner;
        public CancellationToken Token;

        /// <summary>
        /// Returns the activity count of the timeline in the source database, read with the stored
        /// token.
        /// </summary>
        internal int CountActivities(SourceTimeline timeline)
        {
            return Owner.sourceDatabaseReader.CountActivities(timeline.TimelineId, Token);
        }
    }

    /// <summary>
    /// Timeline must be set before MatchesTimeline is called.
    /// </summary>
    internal sealed class TimelineSchemaFilter
    {
        public SourceTimeline Timeline;

        internal bool MatchesTimeline(ChangeLogSchema schema)
        {
            // string.Equals on two strings compares ordinally and is case-sensitive, so names that
            // differ only in case do not match.
            return string.Equals(schema.Name.ToString(), Timeline.TypeName);
        }
    }

    [Serializable]
    internal sealed partial class DelegateCache
    {
        /// <summary>
        /// Each field starts null and holds a delegate bound to Instance once it has been assigned,
        /// as OrderTimelines does for its two keys.
        /// </summary>
        public static Func<SourceTimeline, SourceTimeline> TimelineSelector;
        public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, ViewTimeline> ViewTimelineSelector;
        public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, int> ViewTimelineKey;
        public static Func<Change, int> ChangeKey;
        public static Func<Change, int> ChangeSecondaryKey;
        public static Func<Change, int> ChangeTertiaryKey;
        public static Func<SettingsServerDto, bool> ServerSettingsMissing;
        public static Func<SourceFolder, int> FolderKey;
        public static Func<SourceGroup, int> GroupKey;
        public static Func<SourceGroup, bool> GroupHasKey;
        public static Func<SourceGroup, int> GroupSortKey;
        public static Func<SourceFolder, int> FolderSortKey;
        public static Func<SourceFolder, int> FolderSecondaryKey;
        public static Func<SourceFolder, int> FolderTertiaryKey;
        public static Func<Change[], int, Pair<int, Change[]>> ChangeBatchSplitter;
        public static Func<Pair<int, Change[]>, Triple<int, Change[], byte[]>> ChangeBatchEncoder;
        public static Func<Triple<int, Change[], byte[]>, int> ChangeBatchSize;
        public static Func<Change, bool> ChangeFilter;
        public static Func<SourceActivity, bool> ActivityFilter;
        public static Func<SourceActivity, int> ActivityKey;
        public static Func<SourceActivity, bool> ActivityEnabled;
        public static Func<SourceActivity, int> ActivitySortKey;
        public static Func<SourceGroupList, IEnumerable<int>> GroupListIds;
        public static Func<SourceGroup, bool> GroupEnabled;
        public static Func<SourceGroup, int> GroupPriority;
        public static Func<SourceTimeline, int> TimelineKey;
        public static Func<SourceTimeline, int> TimelineSecondaryKey;

        /// <summary>
        /// Created once during type initialization, so every cached delegate is bound to the same
        /// object.
        /// </summary>
        public static readonly DelegateCache Instance = new DelegateCache();

        /// <summary>
        /// Identity selector that returns the timeline unchanged.
        /// </summary>
        internal SourceTimeline SelectTimeline(SourceTimeline timeline)
        {
            return timeline;
        }

        internal ViewTimeline SelectViewTimeline(Tuple<SourceTimeline, Timeline, ViewTimeline> item)
        {
            return item.Item3;
        }

        internal int ViewTimelineSortKey(Tuple<SourceTimeline, Timeline, ViewTimeline> item)
        {
            return item.Item3.TimelineId;
        }

        /// <summary>
        /// SelectChange, ChangeSortKey and ChangeIdKey all return Id, so chaining them as sort keys
        /// orders changes exactly as Id alone would.
        /// </summary>
        internal int SelectChange(Change change)
        {
            return change.Id;
        }

        internal int ChangeSortKey(Change change)
        {
            return change.Id;
        }

        internal int ChangeIdKey(Change change)
        {
            return change.Id;
        }

        internal bool IsServerSettingsMissing(SettingsServerDto settings)
        {
            // Only a null Url counts as missing; an empty string is treated as present.
            return settings.Url == null;
        }

        internal int SelectFolder(SourceFolder folder)
        {
            return folder.FolderId;
        }

        internal int SelectGroup(SourceGroup group)
        {
            return group.GroupId;
        }

        internal bool GroupHasValue(SourceGroup group)
        {
            // This pairs with GroupValueKey: groups for which it returns false have no folder
            // value to read.
            return group.FolderId.HasValue;
        }

        /// <summary>
        /// Callers must check GroupHasValue first; Value throws InvalidOperationException when
        /// FolderId is null.
        /// </summary>
        internal int GroupValueKey(SourceGroup group)
        {
            return group.FolderId.Value;
        }

        /// <summary>
        /// FolderSortKeyAlt, FolderIdKey and FolderNameKey all return FolderId, the same value
        /// SelectFolder returns, so any of them gives the same ordering.
        /// </summary>
        internal int FolderSortKeyAlt(SourceFolder folder)
        {
            return folder.FolderId;
        }

        internal int FolderIdKey(SourceFolder folder)
        {
            return folder.FolderId;
        }

        internal int FolderNameKey(SourceFolder folder)
        {
            return folder.FolderId;
        }
    }
}
