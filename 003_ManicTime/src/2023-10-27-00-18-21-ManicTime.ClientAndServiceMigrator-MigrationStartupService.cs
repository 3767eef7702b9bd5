using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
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
        internal Pair<int, Change[]> CreateChangePair(Change[] changes, int index)
        {
            return SingletonHolder316.Create(index, changes);
        }

        /// <summary>
        /// The result keeps the index and the change array, and adds the bytes of the changes
        /// serialized as DTOs.
        /// </summary>
        internal Triple<int, Change[], byte[]> SerializeChangePair(Pair<int, Change[]> pair)
        {
            return SingletonHolder320.Create(
                SingletonHolder317.GetIndex(pair),
                SingletonHolder318.GetChanges(pair),
                SingletonHolder319.Serialize(SingletonHolder318.GetChanges(pair).Select<Change, ChangeDto>(ChangeDto.CreateFrom).ToArray()));
        }

        internal int ComputeChecksum(Triple<int, Change[], byte[]> item)
        {
            return SingletonHolder321.Compute(item);
        }

        internal bool IsActivityChange(Change change)
        {
            return StringMatcher.Matches(SingletonHolder273.GetTableName(change), EntityTypes.Activity);
        }

        /// <summary>
        /// This checks only whether the nullable id has a value; GetActivityId reads the same id.
        /// </summary>
        internal bool HasValidActivityId(SourceActivity activity)
        {
            int? id = SingletonHolder239.GetId(activity);
            return NullableIntChecker.HasValue(ref id);
        }

        internal int GetActivityId(SourceActivity activity)
        {
            int? id = SingletonHolder239.GetId(activity);
            return SingletonHolder200.GetValue(ref id);
        }

        internal bool HasValidActivityParentId(SourceActivity activity)
        {
            int? parentId = SingletonHolder238.GetParentId(activity);
            return NullableIntChecker.HasValue(ref parentId);
        }

        internal int GetActivityParentId(SourceActivity activity)
        {
            int? parentId = SingletonHolder238.GetParentId(activity);
            return SingletonHolder200.GetValue(ref parentId);
        }

        internal IEnumerable<int> GetGroupIds(SourceGroupList groupList)
        {
            return SingletonHolder250.GetGroupIds(groupList);
        }

        internal bool HasValidGroupId(SourceGroup group)
        {
            int? id = SingletonHolder261.GetId(group);
            return NullableIntChecker.HasValue(ref id);
        }

        internal int GetGroupId(SourceGroup group)
        {
            int? id = SingletonHolder261.GetId(group);
            return SingletonHolder200.GetValue(ref id);
        }

        internal int GetTimelineStatus(SourceTimeline timeline)
        {
            // Status is 0 only when the timeline key equals this string-table entry; any other key
            // gets ConstantProvider.Get(4).
            return SelfHolder045.AreEqual(TimelineKeyReader.GetKey(timeline), StringTable.Get(12053))
                ? 0
                : ConstantProvider.Get(4);
        }

        internal int GetApplicationTimelineStatus(SourceTimeline timeline)
        {
            // Status is 0 only for timelines whose schema name matches the formatted application
            // schema.
            return SelfHolder045.AreEqual(SchemaNameReader.GetSchemaName(timeline), TextFormatter.Format(ValueFormatter.Format(ChangeLogSchemas.Application)))
                ? 0
                : ConstantProvider.Get(4);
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
    /// Holds per-timeline state that carries over from one saved batch to the next.
    /// </summary>
    internal sealed class TimelineImportState
    {
        public ConcurrentQueue<Change> PendingChanges;
        public List<EntityKeyItem> EntityKeys;
        public int LastIndex;
        public SqlChangeLog ChangeLog;
        public int TotalDuration;
        public Action<long> ReportProgress;
        public MigrationContext Context;
        public Func<Task> FlushAsync;

        /// <summary>
        /// Every change is queued for the change log. Only changes on the activity table also get
        /// an entity key, built with the context's timeline key.
        /// </summary>
        internal void EnqueueChange(Change change)
        {
            PendingChanges.Enqueue(change);
            if (SingletonHolder300.Matches(SingletonHolder273.GetTableName(change), EntityTypes.Activity))
            {
                EntityKeys.Add(SingletonHolder377.Create(change, TimelineKeyProvider.GetKey(Context.Timeline)));
            }
        }

        internal async Task SaveChangesAsync()
        {
            using (NamedScope.Begin(StringTable.Get(11358), null))
            {
                // The insert joins the shared transaction and honours the context's cancel token,
                // so a cancelled or failed batch is part of that one transaction.
                var result = await ChangeLogSqlQuery.InsertAsync(
                    Context.Owner,
                    Context.Transaction,
                    PendingChanges,
                    LastIndex,
                    ChangeLogIdProvider.GetId(ChangeLog),
                    ChangeLogIdFormatter.Format(ChangeLogBuilder.Build(ChangeLog)),
                    false,
                    Context.CancelToken).ConfigureAwait(false);

                // The next batch continues from the index read back from this insert's result, so
                // batches must be saved one after another, never concurrently.
                LastIndex = ChangeCountReader.Read(result);
                // TotalDuration is a running total across all batches, so progress reports
                // cumulative work rather than this batch's amount.
                TotalDuration = TotalDuration + SingletonHolder384.Read(result);
                ReportProgress(TotalDuration);
            }
        }
    }
}
