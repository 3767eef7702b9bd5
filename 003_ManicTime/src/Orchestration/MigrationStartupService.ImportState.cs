/*
 * Turns batches of timeline changes into indexed pairs and then triples holding their UTF-8 JSON,
 * reads optional group, group-list and folder ids on source records, and maps timelines to a
 * status of 0 or 4. A per-timeline import state queues changes and records entity keys for
 * activities. It hands the queue to the owning service's MigrateChangesAsync inside the shared
 * transaction. Each save carries the returned index into the next save and adds to a running,
 * reported activity total.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Serialization.Dtos;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;
// ReSharper disable once CheckNamespace
internal partial class MigrationStartupService : IStartupService
{
    internal sealed partial class DelegateCache
    {
        /// <summary>
        /// The index goes first in the pair although it is the second argument;
        /// CreateChangePair(batch, 3) gives (3, batch).
        /// </summary>
        internal Pair<int, Change[]> CreateChangePair(Change[] changes, int index)
        {
            return new Pair<int, Change[]>(index, changes);
        }

        /// <summary>
        /// Keeps the index and changes and adds their serialized form: each change becomes a
        /// ChangeDto, the array is written as JSON and encoded as UTF-8. An empty batch yields the
        /// bytes of "[]".
        /// </summary>
        internal Triple<int, Change[], byte[]> SerializeChangePair(Pair<int, Change[]> pair)
        {
            return new Triple<int, Change[], byte[]>(
                pair.Item1,
                pair.Item2,
                Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(pair.Item2.Select<Change, ChangeDto>(ChangeDto.CreateFrom).ToArray())));
        }

        /// <summary>
        /// Reads back the index set in CreateChangePair, so the triple still carries its batch
        /// position.
        /// </summary>
        internal int GetBatchIndex(Triple<int, Change[], byte[]> item)
        {
            return item.Item1;
        }

        internal bool IsActivityChange(Change change)
        {
            return string.Equals(change.EntityType, EntityTypes.Activity);
        }

        /// <summary>
        /// This checks only whether the activity's group id has a value; GetActivityGroupId reads it.
        /// </summary>
        internal bool ActivityHasGroup(SourceActivity activity)
        {
            return activity.GroupId.HasValue;
        }

        /// <summary>
        /// Reading Value of an empty nullable throws InvalidOperationException, so call this only
        /// after ActivityHasGroup returns true.
        /// </summary>
        internal int GetActivityGroupId(SourceActivity activity)
        {
            return activity.GroupId.Value;
        }

        internal bool ActivityHasGroupList(SourceActivity activity)
        {
            return activity.GroupListId.HasValue;
        }

        /// <summary>
        /// Call only after ActivityHasGroupList returns true.
        /// </summary>
        internal int GetActivityGroupListId(SourceActivity activity)
        {
            return activity.GroupListId.Value;
        }

        internal IEnumerable<int> GetGroupIds(SourceGroupList groupList)
        {
            return groupList.GroupIds;
        }

        internal bool GroupHasFolder(SourceGroup group)
        {
            return group.FolderId.HasValue;
        }

        /// <summary>
        /// Call only after GroupHasFolder returns true.
        /// </summary>
        internal int GetGroupFolderId(SourceGroup group)
        {
            return group.FolderId.Value;
        }

        internal int GetTimelineStatus(SourceTimeline timeline)
        {
            // Status is 0 only when the timeline's type name equals this string-table entry; any
            // other name gets 4.
            return string.Equals(timeline.TypeName, StringTable.Get(12053))
                ? 0
                : 4;
        }

        internal int GetApplicationTimelineStatus(SourceTimeline timeline)
        {
            // Status is 0 only for timelines whose schema name is the application schema's name.
            return string.Equals(timeline.TypeName, ChangeLogSchemas.Application.Name)
                ? 0
                : 4;
        }
    }

    internal sealed class MigrationContext
    {
        public Timeline Timeline;
        public MigrationStartupService Owner;
        public IDatabaseTransaction Transaction;
        public CancellationToken CancelToken;
    }

    /// <summary>
    /// Every field must be set before use, because EnqueueChange and SaveChangesAsync dereference
    /// them without checks.
    /// </summary>
    internal sealed class TimelineImportState
    {
        public ConcurrentQueue<Change> PendingChanges;
        public List<EntityKeyItem> EntityKeys;
        public int LastIndex;
        public SqlChangeLog ChangeLog;
        public int SavedActivityCount;
        public Action<long> ReportProgress;
        public MigrationContext Context;
        public Func<Task> FlushAsync;

        /// <summary>
        /// Every change is queued, but only activity changes add an entity key. The key is built
        /// from the entity type, the timeline key, the storage id of the change's random sequence
        /// and the entity id.
        /// </summary>
        internal void EnqueueChange(Change change)
        {
            PendingChanges.Enqueue(change);
            if (string.Equals(change.EntityType, EntityTypes.Activity))
            {
                EntityKeys.Add(new EntityKeyItem(change.EntityType, Context.Timeline.TimelineKey, change.RandomSequence.StorageId, change.EntityId));
            }
        }

        internal async Task SaveChangesAsync()
        {
            // The scope is disposed even if migration throws, and in that case LastIndex and the
            // count keep their earlier values.
            using (NamedScope.Begin(StringTable.Get(11358), null))
            {
                var result = await Context.Owner.MigrateChangesAsync(
                    LastIndex,
                    PendingChanges,
                    ChangeLog.Id,
                    false,
                    Context.Transaction,
                    ChangeLog.Key,
                    Context.CancelToken).ConfigureAwait(false);

                LastIndex = result.Item1;
                // SavedActivityCount is a running total across all batches, so progress reports
                // cumulative work rather than this batch's amount.
                SavedActivityCount = SavedActivityCount + result.Item2;
                // For example, a total of 100 plus a batch result of 40 reports 140.
                ReportProgress(SavedActivityCount);
            }
        }
    }
}
