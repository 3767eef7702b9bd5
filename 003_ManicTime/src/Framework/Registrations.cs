using Autofac;
using Autofac.Builder;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;

namespace ManicTime.Client.Win.Migrator
{
    /// <summary>
    /// One instance per container, so the configuration step and the migration share one
    /// ProgressReport and one instance of each store.
    /// </summary>
    internal static class RegistrationHelper
    {
        public static IRegistrationBuilder<T, TData, SingleRegistrationStyle> ddz<T, TData>(IRegistrationBuilder<T, TData, SingleRegistrationStyle> registration) => registration.SingleInstance();
    }

    internal static class TargetCoreRegistrar
    {
        public static IRegistrationBuilder<T, TData, SingleRegistrationStyle> ded<T, TData>(IRegistrationBuilder<T, TData, SingleRegistrationStyle> registration) => RegistrationHelper.ddz(registration);
    }

    internal static class StatisticsRegistrar
    {
        public static IRegistrationBuilder<T, TData, SingleRegistrationStyle> def<T, TData>(IRegistrationBuilder<T, TData, SingleRegistrationStyle> registration) => RegistrationHelper.ddz(registration);
    }

    internal static class TimesheetRegistrar
    {
        public static IRegistrationBuilder<T, TData, SingleRegistrationStyle> deh<T, TData>(IRegistrationBuilder<T, TData, SingleRegistrationStyle> registration) => RegistrationHelper.ddz(registration);
    }

    internal static class SettingsRegistrar
    {
        public static IRegistrationBuilder<T, TData, SingleRegistrationStyle> dej<T, TData>(IRegistrationBuilder<T, TData, SingleRegistrationStyle> registration) => RegistrationHelper.ddz(registration);
    }

    internal static class LastActiveTagRegistrar
    {
        public static IRegistrationBuilder<T, TData, SingleRegistrationStyle> del<T, TData>(IRegistrationBuilder<T, TData, SingleRegistrationStyle> registration) => RegistrationHelper.ddz(registration);
    }

    internal static class RecentSearchesRegistrar
    {
        public static IRegistrationBuilder<T, TData, SingleRegistrationStyle> den<T, TData>(IRegistrationBuilder<T, TData, SingleRegistrationStyle> registration) => RegistrationHelper.ddz(registration);
    }

    internal static class QuickBooksSettingsRegistrar
    {
        public static IRegistrationBuilder<T, TData, SingleRegistrationStyle> dep<T, TData>(IRegistrationBuilder<T, TData, SingleRegistrationStyle> registration) => RegistrationHelper.ddz(registration);
    }

    internal static class TagSourceInstanceRegistrar
    {
        public static IRegistrationBuilder<T, TData, SingleRegistrationStyle> der<T, TData>(IRegistrationBuilder<T, TData, SingleRegistrationStyle> registration) => RegistrationHelper.ddz(registration);
    }

    internal static class TagCombinationListRegistrar
    {
        public static IRegistrationBuilder<T, TData, SingleRegistrationStyle> det<T, TData>(IRegistrationBuilder<T, TData, SingleRegistrationStyle> registration) => RegistrationHelper.ddz(registration);
    }

    internal static class ProgressReportRegistrar
    {
        public static IRegistrationBuilder<T, TData, SingleRegistrationStyle> dev<T, TData>(IRegistrationBuilder<T, TData, SingleRegistrationStyle> registration) => RegistrationHelper.ddz(registration);
    }

    /// <summary>
    /// The stores take the base DocumentDatabase; the core database takes SqlDocumentDatabase.
    /// </summary>
    internal static class DocumentDatabaseRegistrar
    {
        public static void deb(IRegistrationBuilder<SqlDocumentDatabase, SimpleActivatorData, SingleRegistrationStyle> registration)
        {
            registration.AsSelf().As<DocumentDatabase>().SingleInstance();
        }
    }

    internal static class DocumentDatabaseFactory
    {
        public static SqlDocumentDatabase dfb(SqliteDocumentDatabaseProvider provider, SqliteSequence sequence) => new SqlDocumentDatabase(provider, sequence);
    }

    internal static class SettingsSnapshotFactory
    {
        public static IGlobalAppSettingsSnapshot dez(GlobalAppSettings settings) => settings.GetSnapshot();
    }

    /// <summary>
    /// Saving settings replaces the whole set held by the in-memory source.
    /// </summary>
    internal static class SettingsUpdater
    {
        public static void dfd(MemorySettingsSource source, DynamicSettings settings) => source.Settings = settings;
    }
}
