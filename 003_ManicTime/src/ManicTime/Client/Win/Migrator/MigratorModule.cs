/*
 * Registers the migrator's services with an Autofac container. The controller, the document
 * database and the typed databases are registered as single instances, so every component that
 * resolves them shares one object. The settings snapshot and the protected string store carry no
 * lifetime setting, so Autofac's default creates a new one on each resolution. The document
 * database is built by hand from the SQLite provider and the sequence.
 */
using Autofac;
using Oblatix.ManicTime.Shared.AppSettings;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.AppSettings;
using Shared.Storage.DocumentDb;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timesheets;

namespace ManicTime.Client.Win.Migrator {
    public class MigratorModule : Module {
        protected override void Load(ContainerBuilder builder) {
            builder.RegisterType<ApplicationController>().SingleInstance();

            // Each resolution asks the resolved GlobalAppSettings for a new snapshot.
            builder.Register<IGlobalAppSettingsSnapshot>(c => c.Resolve<GlobalAppSettings>().GetSnapshot());

            // AsSelf plus As<DocumentDatabase> with SingleInstance means that requests for either
            // type get the same object.
            builder.Register<SqlDocumentDatabase>(c => {
                var sqlite = c.Resolve<SqliteDocumentDatabaseProvider>();
                var sequence = c.Resolve<SqliteSequence>();
                var sql = new SqlDocumentDatabase(sqlite, sequence);

                return sql;
            }).AsSelf().As<DocumentDatabase>().SingleInstance();

            builder.RegisterType<TargetCoreDatabase>().SingleInstance();
            builder.RegisterType<StatisticsDatabase>().SingleInstance();
            builder.RegisterType<TimesheetDatabase>().SingleInstance();
            builder.RegisterType<SettingsDatabase>().SingleInstance();
            builder.RegisterType<LastActiveTagDatabase>().SingleInstance();
            builder.RegisterType<RecentSearchesDatabase>().SingleInstance();
            builder.RegisterType<QuickBooksSettingsDatabase>().SingleInstance();
            builder.RegisterType<TagSourceInstanceDatabase>().SingleInstance();
            builder.RegisterType<TagCombinationListDatabase>().SingleInstance();
            // Because only As<IMigrationTask> is given, it can be resolved through IMigrationTask
            // but not by its concrete type.
            builder.RegisterType<ProtectedStringStore>()
                .As<IMigrationTask>();

            builder.RegisterType<ProgressReport>().SingleInstance();
        }

    }



}
