using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Timelines;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// The pairing of source timelines with target ones, bound to this migration's stores.
    /// </summary>
    private TimelinePairing TargetTimelinePairingService => new TimelinePairing(this);

    internal sealed partial class DelegateCache
    {
        internal int TimelineIdKey(SourceTimeline timeline)
        {
            return timeline.TimelineId;
        }
    }

    internal sealed class TimelinePairing
    {
        private readonly MigrationStartupService owner;

        public TimelinePairing(MigrationStartupService owner)
        {
            this.owner = owner;
        }

        public TimelinePairing Create(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return this;
        }

        /// <summary>
        /// In timeline order (the application timeline first), each source timeline gets a view
        /// timeline and a target timeline with its empty change log in one transaction. A timeline
        /// its plug-in helper rejects is skipped and leaves nothing behind; the others are mapped in
        /// the migration info, which later steps and the server timelines' helper read.
        /// </summary>
        public async Task<Tuple<SourceTimeline, Timeline, ViewTimeline>[]> Perform(IEnumerable<SourceTimeline> sourceTimelines, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            var pairs = new List<Tuple<SourceTimeline, Timeline, ViewTimeline>>();
            foreach (var sourceTimeline in OrderTimelines(sourceTimelines))
            {
                using (var transaction = await owner.sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
                {
                    var timeline = await owner.timelineService.CreateTimelineAsync(transaction, sourceTimeline.TypeName, cancellationToken).ConfigureAwait(false);
                    var viewTimeline = await owner.targetCoreDatabase.CreateViewTimelineAsync(transaction, sourceTimeline, timeline.TimelineKey, migrationInfo, cancellationToken).ConfigureAwait(false);
                    if (viewTimeline == null)
                    {
                        continue;
                    }

                    transaction.Commit();
                    migrationInfo.SourceTimelineIdToTargetTimelineMap[sourceTimeline.TimelineId] = viewTimeline;
                    migrationInfo.SourceTimelineIdAndTimelineKeyInfo[sourceTimeline.TimelineId] = timeline.TimelineKey;
                    pairs.Add(Tuple.Create(sourceTimeline, timeline, viewTimeline));
                }
            }

            return pairs.ToArray();
        }
    }
}
