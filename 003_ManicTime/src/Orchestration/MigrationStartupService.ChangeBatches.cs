/*
 * Drains queued changes into batches, serializes the batches in parallel and writes them in
 * sequence inside the caller's transaction. Each batch is stored as a content row at the next
 * offset of the change log. A change row then links the batch's last change id to that offset. The
 * method returns the final offset and the number of activity changes written.
 */
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Infrastructure;
using Shared.Storage.Databases;
using Shared.Storage.Timelines.ChangeLogs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

internal partial class MigrationStartupService : IStartupService
{
    private async Task<Tuple<int, int>> MigrateChangesAsync(int initialOffset, ConcurrentQueue<Change> queue, int batchSize, bool flushAll, IDatabaseTransaction transaction, string changeLogKey, CancellationToken ct)
    {
        int offset = initialOffset;
        int matchedCount = 0;
        List<Change[]> batches = new List<Change[]>();

        // Without flushAll, only full batches are taken and any remainder stays queued. With
        // flushAll and batchSize 100, 250 queued changes become two batches of 100 followed by 50
        // single-change batches.
        while (queue.Count >= (flushAll ? 1 : batchSize))
        {
            batches.Add(QueueExtensions.DequeueRange(queue, queue.Count >= batchSize ? batchSize : 1).ToArray());
        }

        // PLINQ does not keep the source order, so the OrderBy restores a fixed sequence before
        // offsets are assigned.
        Triple<int, Change[], byte[]>[] encodedBatches = batches
            .Select(DelegateCache.Instance.CreateChangePair)
            .AsParallel()
            .Select(DelegateCache.Instance.SerializeChangePair)
            .OrderBy(DelegateCache.Instance.GetBatchIndex)
            .ToArray();

        foreach (Triple<int, Change[], byte[]> batch in encodedBatches)
        {
            // The pre-increment gives the first batch initialOffset + 1. With initialOffset 10 and
            // three batches, the rows use offsets 11, 12 and 13, and 13 is returned.
            await this.targetCoreDatabase.CreateContentRowAsync(transaction, changeLogKey, ++offset, batch.Item3, ct).ConfigureAwait(false);
            await this.targetCoreDatabase.CreateChangeRowAsync(transaction, changeLogKey, batch.Item2.Last().Id, offset, ct).ConfigureAwait(false);
            matchedCount += batch.Item2.Count(DelegateCache.Instance.IsActivityChange);
        }

        return Tuple.Create(offset, matchedCount);
    }
}
