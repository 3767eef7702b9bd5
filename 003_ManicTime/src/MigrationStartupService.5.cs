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
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Migrates one timeline's change history and activities into the target change log inside the
    /// given transaction. Returns null when processedCount is 0; otherwise returns the saved change
    /// log and the collected entity keys.
    /// </summary>
    private async Task<Tuple<ChangeLog, EntityKeyItem[]>> MigrateChangeLogAsync(
        Timeline timeline,
        IDatabaseTransaction transaction,
        CancellationToken cancellationToken,
        int processedCount,
        int totalCount,
        SourceTimeline sourceTimeline,
        Dictionary<int, int> idMap)
    {
        var context = new MigrationContext();
        context.Transaction = transaction;
        context.Owner = this;
        context.Timeline = timeline;
        context.CancelToken = cancellationToken;

        using (NamedScope.Begin(StringTable.Get(11337), null))
        {
            var importState = new TimelineImportState();
            importState.Context = context;
            LogWriter2.Write(StringTable.Get(11314), TextFormatter.Format(ValueFormatter.Format(TimelineKeyProvider.GetKey(importState.Context.Timeline))));
            // This check comes before the change log is loaded, so nothing is read or written for
            // a timeline with no processed items.
            if (processedCount == 0)
                return null;

            // Integer division, so the share truncates. With a factor of 100, processedCount 3 and
            // totalCount 10, the share is 300 / 10 = 30.
            importState.ReportProgress = SequenceFactory.CreateProgress(progressReport, processedCount, ConstantProvider.GetFactor(3) * processedCount / totalCount);

            SqlChangeLog sqlChangeLog = await SqlChangeLogQuery.Load(
                    targetCoreDatabase,
                    importState.Context.Transaction,
                    SourceKeyResolver.Resolve(importState.Context.Timeline),
                    importState.Context.CancelToken)
                .ConfigureAwait(false);

            importState.ChangeLog = sqlChangeLog;
            var recordIdMap = new Dictionary<int, int>();
            var entryIdMap = new Dictionary<int, int>();
            var keyIdMap = new Dictionary<int, int>();
            var nameMap = new Dictionary<int, string>();
            importState.PendingChanges = ChangeIdentifierFactory.Create();
            Dictionary<string, int> nameIdMap = KeyIndexBuilder.Create(KeyIndexSource.GetComparer());
            Dictionary<string, int> keyNameIdMap = StringIndexBuilder.Create();
            importState.LastIndex = 0;
            importState.TotalDuration = 0;
            importState.EntityKeys = EntityKeyFactory.Create();
            Action<Change> changeHandler = importState.EnqueueChange;
            Change[] changes = ChangeLogReader.Read(
                this,
                SchemaNameReader.GetSchemaName(sourceTimeline),
                TimelineKeyProvider.GetKey(importState.Context.Timeline),
                recordIdMap,
                entryIdMap,
                nameMap,
                nameIdMap,
                importState.Context.CancelToken);

            // The first and last sequences and the highest change id are taken before the writer
            // runs, because the writer continues numbering from lastSequence and maxChangeId.
            Change firstChange = changes.FirstOrDefault();
            RandomSequence firstSequence = firstChange == null ? null : RandomSequenceFactory.FromChange(firstChange);
            Change lastChange = changes.LastOrDefault();
            RandomSequence lastSequence = lastChange == null ? null : RandomSequenceFactory.FromChange(lastChange);
            int maxChangeId = changes.Any()
                ? changes.Max<Change>(DelegateCache.Instance.SelectChange)
                : 0;
            EnumerableHelper.Each(changes, changeHandler);

            Change[] writtenChanges = ChangeLogWriter.Write(
                this,
                SchemaNameReader.GetSchemaName(sourceTimeline),
                SourceActivityResolver.Resolve(sourceTimeline),
                recordIdMap,
                lastSequence,
                maxChangeId,
                importState.Context.CancelToken);

            // Written changes supply the first sequence only when the read step produced none, so
            // the earliest known change always stays first.
            if (firstSequence == null)
            {
                Change firstWritten = writtenChanges.FirstOrDefault();
                firstSequence = firstWritten == null ? null : RandomSequenceFactory.FromChange(firstWritten);
            }
            Change lastWritten = writtenChanges.LastOrDefault();
            // Falls back to the earlier sequence when the writer returns nothing, so later imports
            // still continue from the last known change.
            lastSequence = (lastWritten == null ? null : RandomSequenceFactory.FromChange(lastWritten)) ?? lastSequence;
            maxChangeId = writtenChanges.Any()
                ? writtenChanges.Max<Change>(DelegateCache.Instance.ChangeSortKey)
                : maxChangeId;
            EnumerableHelper.Each(writtenChanges, changeHandler);

            IDisposable activityScope = NamedScope.Begin(StringTable.Get(11305), null);
            Task flushTask = null;
            try
            {
                IEnumerable<SourceActivity[]> batches = EnumerableHelper.Batch(
                    ActivityBatchSource.Read(sourceDatabaseReader, SourceActivityResolver.Resolve(sourceTimeline), importState.Context.CancelToken),
                    ConstantProvider.GetValue(17));
                // Each batch is imported while the previous batch is still being saved. This
                // overlap is why the flush task is awaited before the next save starts.
                foreach (SourceActivity[] activities in batches)
                {
                    // The scope opened before the loop, or at the end of the previous pass, covers
                    // reading this batch. It is closed here and set to null so the finally block
                    // does not dispose it a second time.
                    activityScope.Dispose();
                    activityScope = null;

                    using (NamedScope.Begin(StringTable.Get(11291), null))
                    {
                        Change[] importedChanges = ActivityImporter.Import(
                            this,
                            SchemaNameReader.GetSchemaName(sourceTimeline),
                            TimelineKeyProvider.GetKey(importState.Context.Timeline),
                            activities,
                            recordIdMap,
                            entryIdMap,
                            keyIdMap,
                            nameMap,
                            nameIdMap,
                            keyNameIdMap,
                            idMap,
                            lastSequence,
                            maxChangeId,
                            importState.Context.CancelToken);
                        // Only the first batch that yields changes sets firstSequence. Every batch
                        // that yields changes advances lastSequence and maxChangeId so the next
                        // import continues from them; a batch that yields none keeps them.
                        if (importedChanges.Any())
                        {
                            firstSequence = firstSequence ?? SequenceRangeFactory.FromChange(importedChanges.First());
                            lastSequence = SequenceRangeFactory.FromChange(importedChanges.Last());
                            maxChangeId = importedChanges.Max<Change>(DelegateCache.Instance.ChangeIdKey);
                        }
                        EnumerableHelper.Each(importedChanges, changeHandler);
                    }

                    using (NamedScope.Begin(StringTable.Get(11285), null))
                    {
                        // Waiting here keeps at most one save in flight. Without it, two saves of
                        // the same import state could run at once.
                        if (flushTask != null)
                            await flushTask.ConfigureAwait(false);
                    }

                    // The save runs in the background so the next batch can be read and imported
                    // meanwhile.
                    flushTask = TaskRunner.Run(importState.SaveChangesAsync, importState.Context.CancelToken);
                    // Reopened so the read of the next batch is covered by its own scope.
                    activityScope = NamedScope.Begin(StringTable.Get(11305), null);
                }
            }
            finally
            {
                // The scope can still be open here when the loop ends normally or a read throws.
                if (activityScope != null)
                    activityScope.Dispose();
            }

            // The last batch's save has no later iteration to wait for it, so it must finish here
            // before the change log query runs.
            using (NamedScope.Begin(StringTable.Get(11285), null))
            {
                if (flushTask != null)
                    await flushTask.ConfigureAwait(false);
            }

            using (NamedScope.Begin(StringTable.Get(11358), null))
            {
                Tuple<int, int> counts = await ChangeLogSqlQuery.ExecuteAsync(
                        this,
                        importState.Context.Transaction,
                        importState.PendingChanges,
                        importState.LastIndex,
                        ChangeLogIdProvider.GetId(importState.ChangeLog),
                        ChangeLogIdFormatter.Format(ChangeLogBuilder.Build(importState.ChangeLog)),
                        true,
                        importState.Context.CancelToken)
                    .ConfigureAwait(false);
                // The pending count from the query decides below whether leftover entries are
                // removed.
                importState.LastIndex = ChangeCountReader.Read(counts);
            }

            ProgressTracker.Complete(importState.ReportProgress, processedCount);

            // The merged log is written only when at least one change was read, written or
            // imported.
            if (firstSequence != null)
            {
                SqlChangeLog mergedChangeLog = TimelineWriter.Build(
                    SequenceMerger.Merge(
                        TimelineChangeMerger.Merge(ChangeLogBuilder.Build(importState.ChangeLog), firstSequence, lastSequence, null),
                        maxChangeId),
                    ChangeLogIdProvider.GetId(importState.ChangeLog));
                importState.ChangeLog = await TimelineEntryWriter.WriteAsync(
                        targetCoreDatabase,
                        importState.Context.Transaction,
                        mergedChangeLog,
                        importState.Context.CancelToken)
                    .ConfigureAwait(false);
            }

            // Leftover entries are removed only when the query reported some still pending.
            if (importState.LastIndex > 0)
            {
                await ChangeLogQueryBuilder.ExecuteAsync(
                        targetCoreDatabase,
                        importState.Context.Transaction,
                        StringFormatter.Concat(
                            StringTable.Get(11268),
                            ChangeLogIdFormatter.Format(ChangeLogBuilder.Build(importState.ChangeLog)),
                            StringTable.Get(11498)),
                        importState.LastIndex,
                        importState.Context.CancelToken)
                    .ConfigureAwait(false);
            }

            return Tuple.Create(ChangeLogBuilder.Build(importState.ChangeLog), EntityKeyItemsBuilder.Build(importState.EntityKeys));
        }
    }
}
