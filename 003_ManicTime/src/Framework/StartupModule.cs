using Autofac;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.DeviceInformation;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;

namespace ManicTime.Client.Win.Migrator.Modules
{
    /// <summary>
    /// Registers the startup services of the migrate command, their controller and the storage
    /// services they take, one instance each.
    /// </summary>
    public class StartupModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<StartupServiceController>().SingleInstance();
            builder.RegisterType<MigrateConfigurationStartupService>().SingleInstance();
            builder.RegisterType<StorageConfigurationService>().SingleInstance();
            builder.RegisterType<DatabaseInitializationService>().SingleInstance();
            builder.RegisterType<MigrationStartupService>().SingleInstance();

            builder.RegisterType<TempFileHandler>().SingleInstance();
            builder.RegisterType<SqliteConnectionStringFactory>().As<ISqliteConnectionStringFactory>().SingleInstance();
            builder.RegisterType<SqliteSqlDatabaseProvider>().SingleInstance();
            builder.RegisterType<SqliteDocumentDatabaseProvider>().SingleInstance();
            builder.RegisterType<SqliteSequence>().SingleInstance();
            builder.RegisterType<DeviceInfoReader>().As<IDeviceInfoReader>().SingleInstance();
            // pending (TARGET): ISqlTimelineDatabaseProvider, ITimelineService, IChangeLogEntityKeyIndexDatabase
        }
    }
}
