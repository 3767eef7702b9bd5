/*
 * Prepares a migration when startup begins and finishes it at shutdown. StartAsync reads a
 * settings snapshot to build the source, copy and target paths, and cancels the whole startup if
 * the source file is missing. Otherwise it checks the source password and registers a
 * MigrateConfiguration in the container. It then copies the source to the user profile area with
 * progress and saves maintenance mode plus a connection string for a new temporary target.
 * StopAsync uses the paths StartAsync stored, and only after a completed migration does it move
 * the temporary target into place and possibly delete the source.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage.Sqlite;
using ManicTime.Client.Win.Migrator.Extensions;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate;

public class MigrateConfigurationStartupService : IStartupService
{
  private const string SourceDefaultManicTimeDatabaseName = "ManicTime.sdf";
  private const string DefaultDatabaseFileName = "ManicTimeCore.db";
  private readonly GlobalAppSettings _appSettings;
  private readonly ISqliteConnectionStringFactory _sqliteConnectionStringFactory;
  private readonly IContainer _container;
  private readonly ProgressReport _progressReport;
  private readonly TempFileHandler _tempFileHandler;

  /// <summary>
  /// Set in StartAsync and read again in StopAsync, so these stay null if StartAsync never ran.
  /// </summary>
  private string? _sourceDatabasePath;
  private string? _sourceDatabaseCopyPath;
  private string? _targetDatabasePath;
  private string? _databasePassword;
  private string? _targetDatabaseTempPath;

  public MigrateConfigurationStartupService(GlobalAppSettings appSettings, ISqliteConnectionStringFactory sqliteConnectionStringFactory,
    IContainer container, ProgressReport progressReport, TempFileHandler tempFileHandler)
  {
    _appSettings = appSettings;
    _sqliteConnectionStringFactory = sqliteConnectionStringFactory;
    _container = container;
    _progressReport = progressReport;
    _tempFileHandler = tempFileHandler;
  }

  public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
  {
    var appSettingsSnapshot = _appSettings.GetSnapshot();
    // With no file name configured, the default source name is used; StopAsync treats exactly that
    // case as the one where the source may be deleted.
    var databaseFileName = appSettingsSnapshot.GetValue("<DatabaseFileNameSetting>")?.ToString() ?? SourceDefaultManicTimeDatabaseName;

    _sourceDatabasePath = appSettingsSnapshot.GetDatabaseFolderPath().CombinePathWith(databaseFileName);
    // Working copies are placed under the user profile folder, named from the executable folder
    // path plus a suffix, so the final target path is written only in StopAsync.
    _sourceDatabaseCopyPath = appSettingsSnapshot.GetUserProfileFolderPath().CombinePathWith(GetFilePathBesideExecutable(databaseFileName));
    _targetDatabasePath = appSettingsSnapshot.GetDatabaseFolderPath().CombinePathWith("Password");
    _targetDatabaseTempPath = appSettingsSnapshot.GetUserProfileFolderPath().CombinePathWith(GetFilePathBesideExecutable("Password"));
    _databasePassword = appSettingsSnapshot.GetValue("<DatabasePasswordSetting>")?.ToString();

    if (!_sourceDatabasePath.IsFileExists())
    {
      MigratorConsoleWriter.Write(new ConsoleEntry.Error($"File '{_sourceDatabasePath}' doesn't exist."));

      // Reports that the whole startup workflow should be cancelled, instead of throwing.
      return StartupServiceStartResult.StartOfWholeStartupWorkflowShouldBeCancelled;
    }

    var configuration = new MigrateConfiguration(_sourceDatabasePath, _databasePassword);

    ValidateSourceDatabase(configuration, cancellationToken);

    var containerBuilder = new ContainerBuilder();
    containerBuilder.RegisterInstance(configuration);
    // Update adds the configuration to the container that is already built, so services resolved
    // after this point can receive it.
    containerBuilder.Update(_container);

    MigratorConsoleWriter.Write(new ConsoleEntry.Info("<SourceDatabaseCheckedMessage>"));

    using (MigratorConsoleWriter.BeginProgress("<MigrationProgressTitle>", null))
    {
      // Progress is scaled by the source file's byte length, which is why the existence check must
      // come first.
      Action<long> onProgressPercentageChange = _progressReport.GetReporter(_sourceDatabasePath.FileInfo().Length, 2);
      
      // The copy goes under the user profile folder, so that folder is created first when one is
      // configured.
      if (appSettingsSnapshot.GetUserProfileFolderPath().IsPresent())
        TempFileHandler.CreateDirectoryPathIfNotExists(appSettingsSnapshot.GetUserProfileFolderPath()!);
      
      await Infrastructure.FileHelper.CopyAsync
      (
        _sourceDatabasePath,
        _sourceDatabaseCopyPath,
        overwrite: true,
        onProgressPercentageChange,
        cancellationToken
      ).ConfigureAwait(false);
    }

    // A cancellation during the copy surfaces here, before the temporary target or the settings
    // are touched.
    cancellationToken.ThrowIfCancellationRequested();

    // A temporary target left over from an earlier run is removed, so the new connection string
    // points at a fresh file.
    if (_targetDatabaseTempPath.IsFileExists())
      File.Delete(_targetDatabaseTempPath);

    var connectionString = _sqliteConnectionStringFactory.CreateConnectionString(_targetDatabaseTempPath, "", true);

    // Getting the updater ignores cancellation; only the save observes the token.
    using (var appSettings = await _appSettings.GetUpdaterAsync(CancellationToken.None).ConfigureAwait(false))
    {
      // Both settings are saved together before Success is returned, which switches the app to
      // maintenance mode on the temporary target database.
      appSettings.SetSetting("MaintenanceMode", "On");
      appSettings.SetSetting("<DatabaseConnectionStringSetting>", connectionString);
      await appSettings.SaveAsync(cancellationToken).ConfigureAwait(false);
    }

    return StartupServiceStartResult.Success;
  }

  private void ValidateSourceDatabase(MigrateConfiguration configuration, CancellationToken cancellationToken)
  {
    new Source.SourceDatabaseReader(configuration.SourceDatabasePath, configuration.DatabasePassword).AssertPassword(cancellationToken);
  }

  public Task StopAsync(CancellationToken cancellationToken)
  {
    // MigrationResult is shared static state; if the migration did not complete, nothing is moved
    // or deleted and only completion of progress is reported.
    if (MigrationResult.Completed)
    {
      var appSettings = _appSettings.GetSnapshot();
      MigratorConsoleWriter.Write(new ConsoleEntry.Info("   Database migration..."));
      // File.Move without overwrite fails if a file already exists at the target path.
      File.Move(_targetDatabaseTempPath, _targetDatabasePath);
      var isDatabaseFileNameNotConfigured = string.IsNullOrEmpty((string)appSettings.GetValue("<DatabaseFileNameSetting>"));
      
      if (string.IsNullOrEmpty((string)appSettings.GetValue("<DatabasePasswordSetting>")))
        MigratorConsoleWriter.Write(new ConsoleEntry.Info("Warning! Will be migrated database with empty password in this case. If you want to migrate database with some password configured, include properly --databasePasswordFile argument in migration commandline."));

      // Only a default-named source is deleted, and a source named in settings is kept. Example:
      // an empty file name setting means ManicTime.sdf was migrated, so it is removed.
      if (isDatabaseFileNameNotConfigured)
      {
        File.Delete(_sourceDatabasePath);
      }
      
      MigratorConsoleWriter.Write(new ConsoleEntry.Info(" DONE!"));
    }

    _progressReport.ReportCompleted();

    return Task.FromResult(true);
  }

  /// <summary>
  /// Appends the suffix to the file name joined with the executable's folder; the callers then join
  /// the result with the user profile folder.
  /// </summary>
  private string? GetFilePathBesideExecutable(string fileName)
  {
    return string.Concat(_tempFileHandler.CombinePathWithCurrentExecutablePathFolder(fileName), "<TargetFileSuffix>");
  }
}
