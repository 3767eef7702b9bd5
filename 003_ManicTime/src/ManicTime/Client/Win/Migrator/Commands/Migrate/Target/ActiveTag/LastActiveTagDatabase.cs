/*
 * Writes the last-used stopwatch, pomodoro, timer-duration and active-tag-controller documents
 * into a shared DocumentDatabase. The constructor registers a configuration for each of the four
 * document types. Since this happens before any write method can run on the instance, every type
 * is set up before it is stored. Each write method then passes its single document to CreateAsync.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagDatabase
    {
        readonly DocumentDatabase documentDatabase;

        public LastActiveTagDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;

            // Registration runs every time this class is constructed, so a second instance on the
            // same database configures the same four types again.
            documentDatabase.Configure(DocumentConfiguration.Create<LastStopwatchTag>());
            documentDatabase.Configure(DocumentConfiguration.Create<LastPomodoroTag>());
            documentDatabase.Configure(DocumentConfiguration.Create<LastTimerDurations>());
            documentDatabase.Configure(DocumentConfiguration.Create<LastActiveTagController>());
        }

        public async Task UpdateLastStopwatchTagAsync(LastStopwatchTag lastStopwatchTag,
                                                      CancellationToken cancellationToken)
        {
            // The cancellation token goes straight to the database call. ConfigureAwait(false)
            // lets the continuation resume off the caller's synchronization context, and the other
            // three write methods follow the same pattern.
            await documentDatabase.CreateAsync(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastPomodoroTagAsync(LastPomodoroTag lastPomodoroTag,
                                                     CancellationToken cancellationToken)
        {
            await documentDatabase.CreateAsync(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastTimerDurationsAsync(LastTimerDurations lastTimerDurations,
                                                        CancellationToken cancellationToken)
        {
            await documentDatabase.CreateAsync(lastTimerDurations, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastActiveTagControllerAsync(LastActiveTagController lastActiveTagController,
                                                             CancellationToken cancellationToken)
        {
            await documentDatabase.CreateAsync(lastActiveTagController, cancellationToken).ConfigureAwait(false);
        }
    }
}
