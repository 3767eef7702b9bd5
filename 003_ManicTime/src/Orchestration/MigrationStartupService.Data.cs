/*
 * Copies stored data from the source database into the new stores as part of startup migration.
 * MigrateDataAsync fixes the order: activities, statistics, last active tags, timesheets, then
 * settings. The statistics, timesheet and last-tag steps each read their data from
 * sourceDatabaseReader, write it through the matching target store, and run inside a named scope
 * after a debug trace.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using Shared.Storage.Timesheets;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Each step is awaited before the next starts, so the steps never overlap, and an exception or
    /// cancellation in one step means no later step runs.
    /// </summary>
    private async Task MigrateDataAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        await MigrateActivitiesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateStatisticsAsync(cancellationToken).ConfigureAwait(false);
        await MigrateLastActiveTagAsync(cancellationToken).ConfigureAwait(false);
        await MigrateTimesheetsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
        await MigrateSettings(migrationInfo, cancellationToken).ConfigureAwait(false);
    }

    private async Task MigrateStatisticsAsync(CancellationToken cancellationToken)
    {
        // Each step opens its own scope from NamedScope and disposes it when the step
        // ends, including when a write throws or the token is cancelled.
        using (NamedScope.Begin(StringTable.Get(11502), null))
        {
            Debug.WriteLine(StringTable.Get(11487));

            // The reader returns every group at once, before any save starts; an empty array means
            // nothing is written.
            StatisticsGroupDto[] groups = sourceDatabaseReader.LoadStatisticsGroups(cancellationToken);

            foreach (var group in groups)
            {
                // Saves run one at a time in array order, and the token goes to each save rather
                // than being checked by the loop itself.
                await statisticsDatabase.SaveAsync(group, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private async Task MigrateTimesheetsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (NamedScope.Begin(StringTable.Get(11463), null))
        {
            Debug.WriteLine(StringTable.Get(11441));

            // Unlike statistics, the timesheet load takes migrationInfo, so what it returns can
            // depend on that migration's details.
            Timesheet[] timesheets = sourceDatabaseReader.LoadTimesheets(migrationInfo, cancellationToken);

            foreach (var timesheet in timesheets)
            {
                // Each timesheet is passed to CreateAsync, not to an update call.
                await timesheetDatabase.CreateAsync(timesheet, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private async Task MigrateLastActiveTagAsync(CancellationToken cancellationToken)
    {
        using (NamedScope.Begin(StringTable.Get(11417), null))
        {
            Debug.WriteLine(StringTable.Get(11402));

            // The four values below are loaded and written independently, and a null result skips
            // only its own update, so any mix of them may be present.
            LastActiveTagController lastActiveTag = sourceDatabaseReader.LoadLastActiveTag(cancellationToken);
            if (lastActiveTag != null)
            {
                await lastActiveTagDatabase.UpdateLastActiveTagControllerAsync(lastActiveTag, cancellationToken).ConfigureAwait(false);
            }

            LastStopwatchTag lastStopwatchTag = sourceDatabaseReader.LoadLastStopwatchTag(cancellationToken);
            if (lastStopwatchTag != null)
            {
                await lastActiveTagDatabase.UpdateLastStopwatchTagAsync(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
            }

            LastTimerDurations lastTimerDurations = sourceDatabaseReader.LoadLastTimerDurations(cancellationToken);
            if (lastTimerDurations != null)
            {
                await lastActiveTagDatabase.UpdateLastTimerDurationsAsync(lastTimerDurations, cancellationToken).ConfigureAwait(false);
            }

            LastPomodoroTag lastPomodoroTag = sourceDatabaseReader.LoadLastPomodoroTag(cancellationToken);
            if (lastPomodoroTag != null)
            {
                await lastActiveTagDatabase.UpdateLastPomodoroTagAsync(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
