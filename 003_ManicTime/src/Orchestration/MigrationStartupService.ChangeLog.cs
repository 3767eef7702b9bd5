/*
 * Migrates one source timeline's change log into the target database inside the caller's
 * transaction. Changes come from three stages in order: change-log records, folder changes, then
 * activities read in batches. Each stage continues from the last sequence and highest change id
 * left by the one before. All changes go to one shared queue, which is saved by background tasks
 * while the next batch is collected. The stored change log then gets the merged sequence range and
 * change id, and a content sequence is written when rows were written.
 */
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Returns null without reading or writing anything when processedCount is 0; otherwise returns
    /// the updated change log and the entity keys gathered in the import state.
    /// </summary>
    private async Task<Tuple<ChangeLog, EntityKeyItem[]>> MigrateChangeLogAsync(
        Timeline timeline,
        IDatabaseTransaction transaction,
        CancellationToken cancellationToken,
        int processedCount,
        int totalCount,
        SourceTimeline sourceTimeline,
        Dictionary<int, int> activityIdMap)
    {
        // One context carries the transaction, timeline and cancellation token, so every later
        // call works in the same transaction.
        var context = new MigrationContext();
        context.Transaction = transaction;
        context.Owner = this;
        context.Timeline = timeline;
        context.CancelToken = cancellationToken;

        using (NamedScope.Begin(StringTable.Get(11337), null))
        {
            var importState = new TimelineImportState();
            importState.Context = context;
            Debug.WriteLine(StringTable.Get(11314) + importState.Context.Timeline.TimelineKey);
            if (processedCount == 0)
                return null;

            // Integer division, so the share truncates. With processedCount 3 and
            // totalCount 10, the share is 285 / 10 = 28.
            importState.ReportProgress = progressReport.GetReporter(processedCount, (int)ProgressCapPercent * processedCount / totalCount);

            // The target's existing change log is read first; its Id and Key are used for writing
            // content rows, merging the range and naming the sequence.
            importState.ChangeLog = await targetCoreDatabase.GetChangeLogAsync(
                    importState.Context.Transaction,
                    importState.Context.Timeline.TimelineKey,
                    importState.Context.CancelToken)
                .ConfigureAwait(false);

            // These maps are passed to MigrateChangeLogs, MigrateFolderChanges and every
            // CollectActivityChanges call, so ids and hashes recorded in one stage are visible to
            // the later ones.
            var folderIdMap = new Dictionary<int, int>();
            var groupIdMap = new Dictionary<int, int>();
            var groupListIdMap = new Dictionary<int, int>();
            var eventTimelineGroupIds = new Dictionary<int, string>();
            importState.PendingChanges = new ConcurrentQueue<Change>();
            Dictionary<string, int> groupHashMap = new Dictionary<string, int>(StringComparer.Ordinal);
            Dictionary<string, int> groupListHashMap = new Dictionary<string, int>();
            importState.LastIndex = 0;
            importState.SavedActivityCount = 0;
            importState.EntityKeys = new List<EntityKeyItem>();
            // Every change from all three stages goes through this one handler, in stage order, so
            // the pending queue keeps that order.
            Action<Change> changeHandler = importState.EnqueueChange;
            Change[] changes = MigrateChangeLogs(
                sourceTimeline.TypeName,
                FindSchema(sourceTimeline.TypeName),
                folderIdMap,
                groupIdMap,
                eventTimelineGroupIds,
                groupHashMap,
                importState.Context.CancelToken);

            // The first and last sequences and the highest change id are taken before
            // MigrateFolderChanges runs, because it continues numbering from lastSequence and
            // maxChangeId.
            Change firstChange = changes.FirstOrDefault();
            RandomSequence firstSequence = firstChange == null ? null : firstChange.RandomSequence;
            Change lastChange = changes.LastOrDefault();
            RandomSequence lastSequence = lastChange == null ? null : lastChange.RandomSequence;
            // With no changes the id starts from 0, so the next stage starts counting from
            // scratch.
            int maxChangeId = changes.Any()
                ? changes.Max<Change>(DelegateCache.Instance.ChangeIdKey)
                : 0;
            EnumerableHelper.Each(changes, changeHandler);

            Change[] writtenChanges = MigrateFolderChanges(
                sourceTimeline.TypeName,
                sourceTimeline.TimelineId,
                folderIdMap,
                lastSequence,
                maxChangeId,
                importState.Context.CancelToken);

            // Written changes supply the first sequence only when MigrateChangeLogs produced none,
            // so the earliest known change always stays first.
            if (firstSequence == null)
            {
                Change firstWritten = writtenChanges.FirstOrDefault();
                firstSequence = firstWritten == null ? null : firstWritten.RandomSequence;
            }
            Change lastWritten = writtenChanges.LastOrDefault();
            // Falls back to the earlier sequence when MigrateFolderChanges returns nothing, so later
            // imports still continue from the last known change.
            lastSequence = (lastWritten == null ? null : lastWritten.RandomSequence) ?? lastSequence;
            // If the first stage's highest id is 5 and no folder changes come back, maxChangeId
            // stays 5; if the folder changes top out at 8, it becomes 8.
            maxChangeId = writtenChanges.Any()
                ? writtenChanges.Max<Change>(DelegateCache.Instance.ChangeIdKey)
                : maxChangeId;
            EnumerableHelper.Each(writtenChanges, changeHandler);

            // This scope is opened before the loop and reopened at the end of each pass, so it
            // covers each advance of the batch enumerator, that is, the reading of the next
            // activities.
            IDisposable activityScope = NamedScope.Begin(StringTable.Get(11305), null);
            Task flushTask = null;
            try
            {
                // Activities are handled 17 at a time; each batch produces its own changes and its
                // own save task.
                IEnumerable<SourceActivity[]> batches = EnumerableHelper.Batch(
                    ReadActivitiesWithGroupIds(sourceDatabaseReader, sourceTimeline.TimelineId, importState.Context.CancelToken),
                    17);
                foreach (SourceActivity[] activities in batches)
                {
                    // Nulling the reference after Dispose keeps the finally block from disposing
                    // the same scope twice if the batch work throws.
                    activityScope.Dispose();
                    activityScope = null;

                    using (NamedScope.Begin(StringTable.Get(11291), null))
                    {
                        // Each batch receives the current lastSequence and maxChangeId, so its
                        // changes continue from the previous batch rather than from the first
                        // stages.
                        Change[] importedChanges = CollectActivityChanges(
                            importState.Context.Timeline.TimelineKey,
                            FindSchema(sourceTimeline.TypeName),
                            activities,
                            folderIdMap,
                            groupIdMap,
                            groupListIdMap,
                            eventTimelineGroupIds,
                            groupHashMap,
                            groupListHashMap,
                            activityIdMap,
                            lastSequence,
                            maxChangeId,
                            importState.Context.CancelToken);
                        // Only the first batch that yields changes sets firstSequence. Every batch
                        // that yields changes advances lastSequence and maxChangeId so the next
                        // import continues from them; a batch that yields none keeps them.
                        if (importedChanges.Any())
                        {
                            firstSequence = firstSequence ?? importedChanges.First().RandomSequence;
                            lastSequence = importedChanges.Last().RandomSequence;
                            maxChangeId = importedChanges.Max<Change>(DelegateCache.Instance.ChangeIdKey);
                        }
                        EnumerableHelper.Each(importedChanges, changeHandler);
                    }

                    using (NamedScope.Begin(StringTable.Get(11285), null))
                    {
                        // At most one save task runs at a time: batch N's changes are collected
                        // while the save started after batch N-1 may still be running, and that
                        // save is awaited here before the next one starts.
                        if (flushTask != null)
                            await flushTask.ConfigureAwait(false);
                    }

                    // The cancellation token passed to Task.Run only stops a task that has not
                    // started yet; the token stored in the context remains available to the save
                    // itself.
                    flushTask = Task.Run(importState.SaveChangesAsync, importState.Context.CancelToken);
                    activityScope = NamedScope.Begin(StringTable.Get(11305), null);
                }
            }
            finally
            {
                // Closes the scope only if the loop ended or threw while it was open.
                if (activityScope != null)
                    activityScope.Dispose();
            }

            using (NamedScope.Begin(StringTable.Get(11285), null))
            {
                // The save started after the last batch is never awaited inside the loop, so it is
                // awaited here before the queue is handed on.
                if (flushTask != null)
                    await flushTask.ConfigureAwait(false);
            }

            using (NamedScope.Begin(StringTable.Get(11358), null))
            {
                // Runs after every save has finished, starting from importState.LastIndex with the
                // remaining queue, and writes under the change log's Id and Key.
                Tuple<int, int> counts = await MigrateChangesAsync(
                        importState.LastIndex,
                        importState.PendingChanges,
                        importState.ChangeLog.Id,
                        true,
                        importState.Context.Transaction,
                        importState.ChangeLog.Key,
                        importState.Context.CancelToken)
                    .ConfigureAwait(false);
                // The last content row id written decides below whether the change log's
                // sequence is stored.
                importState.LastIndex = counts.Item1;
            }

            // Reported after all writes for this timeline, with the count the reporter was created
            // from.
            importState.ReportProgress(processedCount);

            if (firstSequence != null)
            {
                // The sequence range is merged first and the highest change id second, and the
                // result is rebuilt with the original Id so the update targets the existing row.
                SqlChangeLog mergedChangeLog = SqlChangeLogFactory.Create(
                    LastChangeIdMerger.Merge(
                        SequenceRangeMerger.Merge(importState.ChangeLog, firstSequence, lastSequence, null),
                        maxChangeId),
                    importState.ChangeLog.Id);
                // The updated change log replaces the one in the import state, so the sequence
                // name below and the returned value use it.
                importState.ChangeLog = await targetCoreDatabase.UpdateChangeLogAsync(
                        importState.Context.Transaction,
                        mergedChangeLog,
                        importState.Context.CancelToken)
                    .ConfigureAwait(false);
            }

            // The sequence is stored only when at least one content row was written.
            if (importState.LastIndex > 0)
            {
                // The sequence name is built from the change log's Key between two fixed strings,
                // and its value is the last content row id.
                await targetCoreDatabase.SetSequenceAsync(
                        importState.Context.Transaction,
                        string.Concat(
                            StringTable.Get(11268),
                            importState.ChangeLog.Key,
                            StringTable.Get(11498)),
                        importState.LastIndex,
                        importState.Context.CancelToken)
                    .ConfigureAwait(false);
            }

            // The entity keys are copied to an array when the result is built.
            return Tuple.Create((ChangeLog)importState.ChangeLog, importState.EntityKeys.ToArray());
        }
    }
}
