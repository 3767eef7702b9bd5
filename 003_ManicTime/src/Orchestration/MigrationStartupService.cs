/*
 * Moves data from a source database, opened with the configured password, into the target SQLite
 * store as a startup service. The constructor binds one source reader and opens the target SQL
 * database, and every shown step reads through that reader. StartAsync runs the work on a task
 * under a "Migrate" logging scope, where a progress indicator drives timeline loading, which pairs
 * each source timeline with a target timeline and view. Change logs are saved per timeline inside
 * a transaction the caller supplies. Tag-library settings are extended with shortcuts and pinned
 * tags read from the source.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags;
using Shared.PerformanceMonitoring;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Logging;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timesheets;
using Shared.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.PinnedTags;
using Oblatix.ManicTime.Shared.DeviceInformation;
using Shared.Storage.AppSettings;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared;
using Oblatix.ManicTime.Shared;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

internal partial class MigrationStartupService : IStartupService
{
    private readonly TargetCoreDatabase targetCoreDatabase;
    private readonly IDeviceInfoReader deviceInfoReader;
    private readonly ISqlDatabase sqlDatabase;
    private readonly ITimelineService timelineService;
    private readonly IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndex;
    private readonly GlobalAppSettings globalAppSettings;
    private readonly ProgressReport progressReport;
    private readonly StatisticsDatabase statisticsDatabase;
    private readonly TimesheetDatabase timesheetDatabase;
    private readonly LastActiveTagDatabase lastActiveTagDatabase;
    private readonly RecentSearchesDatabase recentSearchesDatabase;
    private readonly QuickBooksSettingsDatabase quickBooksSettingsDatabase;
    private readonly SettingsDatabase settingsDatabase;
    private readonly TagSourceInstanceDatabase tagSourceInstanceDatabase;
    private readonly TagCombinationListDatabase tagCombinationListDatabase;
    private readonly IMigrationTask migrationContext;
    private readonly SourceDatabaseReader sourceDatabaseReader;
    private const double ProgressCapPercent = 95d;

    /// <summary>
    /// Builds the migration from the injected services. The source reader and the target SQL
    /// database are created here, not injected, because both are given the configured database
    /// password.
    /// </summary>
    public MigrationStartupService(
        MigrateConfiguration configuration,
        SqliteSqlDatabaseProvider targetDatabaseProvider,
        TargetCoreDatabase targetCoreDatabase,
        IDeviceInfoReader deviceInfoReader,
        ITimelineService targetTimelineService,
        IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndexDatabase,
        GlobalAppSettings globalAppSettings,
        ProgressReport progress, 
        StatisticsDatabase statisticsDatabase, 
        TimesheetDatabase timesheetDatabase,
        LastActiveTagDatabase lastActiveTagDatabase,
        RecentSearchesDatabase recentSearchesDatabase,
        QuickBooksSettingsDatabase quickBooksSettingsDatabase,
        SettingsDatabase settingsDatabase,
        TagSourceInstanceDatabase tagSourceInstanceDatabase,
        TagCombinationListDatabase tagCombinationListDatabase,
        IMigrationTask migrationContext)
    {
        this.targetCoreDatabase = targetCoreDatabase;

        // The source reader is bound to the configured source database path and password. Every
        // migration step reads through this one reader.
        sourceDatabaseReader = new SourceDatabaseReader(configuration.SourceDatabasePath, configuration.DatabasePassword);
        // The target connection string is the global ClientId setting (the new store's connection
        // string); the password is handed on with it.
        sqlDatabase = targetDatabaseProvider.GetSqlDatabase(DatabaseFactory.BuildConnectionString(globalAppSettings.GetStringValue(GlobalAppSettings.ClientId), configuration.DatabasePassword));
        this.deviceInfoReader = deviceInfoReader;
        timelineService = targetTimelineService;
        changeLogEntityKeyIndex = changeLogEntityKeyIndexDatabase;
        this.globalAppSettings = globalAppSettings;
        progressReport = progress;
        this.statisticsDatabase = statisticsDatabase;
        this.timesheetDatabase = timesheetDatabase;
        this.lastActiveTagDatabase = lastActiveTagDatabase;
        this.recentSearchesDatabase = recentSearchesDatabase;
        this.quickBooksSettingsDatabase = quickBooksSettingsDatabase;
        this.settingsDatabase = settingsDatabase;
        this.tagSourceInstanceDatabase = tagSourceInstanceDatabase;
        this.tagCombinationListDatabase = tagCombinationListDatabase;
        this.migrationContext = migrationContext;
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // The lambda defers the call to MigrateCoreWithProgressAsync until TaskUtils.Run executes
        // it, so the migration starts on that task and inside the "Migrate" logging scope. The
        // same token goes to both the run and the migration, so cancelling it reaches both.
        return TaskUtils.Run(() => CommandLoggingScope.Perform("Migrate", MigrateCoreWithProgressAsync(cancellationToken)), cancellationToken);
    }

    private Task MigrateCoreWithProgressAsync(CancellationToken cancellationToken)
    {
        // Progress opens at 1 on a 0 to 100 scale with the message "Starting migration".
        // LoadTimelinesAsync is passed as a delegate rather than called here, and its
        // MigrationInfo argument has to come from Report, so timeline loading runs under this
        // indicator.
        return progressReport.Report(EnumerationProgressIndicator.WithMessage("Starting migration").WithMinProgress(0).WithProgress(1).WithMaxProgress(100), cancellationToken, 
            LoadTimelinesAsync);
    }    

    private Task<Tuple<SourceTimeline, Timeline, ViewTimeline>[]> LoadTimelinesAsync(MigrationInfo migrationInfo, CancellationToken token)
    {
        // Source timelines are read through the shared reader. A pairing service created with this
        // token then uses migrationInfo to match each one with a target Timeline and its
        // ViewTimeline. The result is an array of triples in the form (source, target, view),
        // produced inside the "Migrate timelines" logging scope.
        return TaskUtils.Run(() => CommandLoggingScope.Perform("Migrate timelines", TargetTimelinePairingService.Create(token).Perform(sourceDatabaseReader.GetTimelines(token), migrationInfo, token)), token);
    }

    private Task<Tuple<ChangeLog, EntityKeyItem[]>> MigrateChangeLogAsync(IDatabaseTransaction transaction, SourceTimeline sourceTimeline, Timeline target, int numberOfChanges, int totalCount, Dictionary<int, int> activityIdMap, CancellationToken token)
    {
        // Saves numberOfChanges changes for one timeline inside the caller's transaction; their
        // share of totalCount, the activity count of all timelines, is this timeline's share of
        // the progress. activityIdMap is passed through unchanged. Committing or rolling back
        // belongs to the caller.
        return TaskUtils.Run(() => CommandLoggingScope.Perform($"Save {numberOfChanges} changes for timeline {sourceTimeline.TimelineId}", MigrateChangeLogAsync(target, transaction, token, numberOfChanges, totalCount, sourceTimeline, activityIdMap)), token);
    }

    /// <summary>
    /// DynamicSettings.With gives back a settings value that is assigned over the old one, and the
    /// ref parameter is what lets the caller see that replacement. Without ref, the added shortcuts
    /// would be lost when the method returns.
    /// </summary>
    private void ApplyTagShortcuts(ref DynamicSettings tagLibrarySettings, CancellationToken token)
    {
        using (Trace.Block("Migrate shortcuts"))
        {
            var shortcuts = TagShortcutsDatabaseReader.Get(sourceDatabaseReader, token);
            // The settings change only when at least one shortcut exists. An empty result leaves
            // the caller's settings exactly as they were, and no "Shortcuts" entry is written.
            if (shortcuts.Any())
            {
                tagLibrarySettings = tagLibrarySettings.With("Shortcuts", shortcuts);
            }
        }
    }

    /// <summary>
    /// Follows the same ref pattern as ApplyTagShortcuts, storing the pinned tags under the
    /// "PinnedTags" key inside a "Migrate pins" trace block. The caller's settings are replaced
    /// only if the reader returns something.
    /// </summary>
    private void ApplyPinnedTags(ref DynamicSettings tagLibrarySettings, CancellationToken token)
    {
        using (Trace.Block("Migrate pins"))
        {
            var pinnedTags = PinnedTagsDatabaseReader.Get(sourceDatabaseReader, token);
            // Unlike shortcuts, pinned tags are checked only for null. An empty, non-null result
            // is therefore still written under "PinnedTags", while a null result leaves the
            // settings unchanged.
            if (pinnedTags != null)
            {
                tagLibrarySettings = tagLibrarySettings.With("PinnedTags", pinnedTags);
            }
        }
    }

}
