/*
 * An Autofac module that registers the migrate command's startup services, their controller, and
 * the SQLite storage services they depend on. Every registration is SingleInstance, so each
 * component that asks for one of these gets the same object for the life of the container. Types
 * registered with As are resolvable only through that interface, while the others are resolved by
 * their own type.
 */
using Autofac;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.DeviceInformation;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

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
            // These startup services are resolved by their concrete types.
            builder.RegisterType<StartupServiceController>().SingleInstance();
            builder.RegisterType<MigrateConfigurationStartupService>().SingleInstance();
            builder.RegisterType<StorageConfigurationService>().SingleInstance();
            builder.RegisterType<DatabaseInitializationService>().SingleInstance();
            builder.RegisterType<MigrationStartupService>().SingleInstance();

            builder.RegisterType<TempFileHandler>().SingleInstance();
            // Registered with As, so it is resolvable only as ISqliteConnectionStringFactory, not
            // by its class.
            builder.RegisterType<SqliteConnectionStringFactory>().As<ISqliteConnectionStringFactory>().SingleInstance();
            builder.RegisterType<SqliteSqlDatabaseProvider>().SingleInstance();
            builder.RegisterType<SqliteDocumentDatabaseProvider>().SingleInstance();
            builder.RegisterType<SqliteSequence>().SingleInstance();
            builder.RegisterType<DeviceInfoReader>().As<IDeviceInfoReader>().SingleInstance();
            builder.RegisterType<SqlTimelineDatabaseProvider>().As<ISqlTimelineDatabaseProvider>().SingleInstance();
            builder.RegisterType<TimelineService>().As<ITimelineService>().SingleInstance();
            builder.RegisterType<ChangeLogEntityKeyIndexDatabase>().As<IChangeLogEntityKeyIndexDatabase>().SingleInstance();
        }
    }
}
