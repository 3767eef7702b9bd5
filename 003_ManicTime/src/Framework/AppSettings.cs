/*
 * Keeps application settings as immutable DynamicSettings sets. GlobalAppSettings reads the
 * current set from a MemorySettingsSource through snapshots, which hold whatever set was current
 * when they were taken. Writes go through an Updater, which builds changed copies and hands the
 * whole set to an IDynamicSettingsSourceUpdater on SaveAsync. The updater never writes to the
 * source itself, so a later snapshot sees a saved change only if that source updater replaces the
 * source's set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.AppSettings
{
    /// <summary>
    /// An immutable set of named values: With and AddSetting return a new set.
    /// </summary>
    public class DynamicSettings
    {
        /// <summary>
        /// Never changed after construction; only With makes a changed copy.
        /// </summary>
        private readonly Dictionary<string, object> values;

        public DynamicSettings()
            : this(new Dictionary<string, object>())
        {
        }

        private DynamicSettings(Dictionary<string, object> values)
        {
            this.values = values;
        }

        /// <summary>
        /// Exposed read-only, so holders of a set cannot alter a set that others share.
        /// </summary>
        public IReadOnlyDictionary<string, object> Values => values;

        public DynamicSettings With(string name, object value)
        {
            // Every call copies the whole dictionary. A name that already exists is overwritten,
            // not duplicated. For example, a set {a:1} given With("a", 2) returns {a:2}, while the
            // original still holds {a:1}.
            var copy = new Dictionary<string, object>(values);
            copy[name] = value;
            return new DynamicSettings(copy);
        }

        public DynamicSettings AddSetting(string name, object value)
        {
            // Behaves exactly like With, so it does not throw when the name already exists.
            return With(name, value);
        }
    }

    public interface IDynamicSettingsSourceUpdater
    {
        Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken);
    }

    public interface IGlobalAppSettingsSnapshot
    {
        object GetValue(string name);
    }

    /// <summary>
    /// The application's settings: read through a snapshot, changed through an updater whose
    /// SaveAsync hands the new set to the source's updater.
    /// </summary>
    public class GlobalAppSettings
    {
        /// <summary>
        /// The connection string of the target database, written by the configuration step.
        /// </summary>
        public const string ClientId = "<DatabaseConnectionStringSetting>";

        private readonly MemorySettingsSource source;
        private readonly IDynamicSettingsSourceUpdater sourceUpdater;

        public GlobalAppSettings(MemorySettingsSource source, IDynamicSettingsSourceUpdater sourceUpdater)
        {
            this.source = source;
            this.sourceUpdater = sourceUpdater;
        }

        public IGlobalAppSettingsSnapshot GetSnapshot()
        {
            // Captures the set current at this moment. Later saves do not change this snapshot.
            return new Snapshot(source.Settings);
        }

        public string GetStringValue(string name)
        {
            // Returns null both for a missing name and for a stored null value.
            return GetSnapshot().GetValue(name)?.ToString();
        }

        public Task<Updater> GetUpdaterAsync(CancellationToken cancellationToken)
        {
            // Already complete, with no I/O. The updater starts from the set current at this call.
            return Task.FromResult(new Updater(source.Settings, sourceUpdater));
        }

        private sealed class Snapshot : IGlobalAppSettingsSnapshot
        {
            private readonly DynamicSettings settings;

            public Snapshot(DynamicSettings settings)
            {
                this.settings = settings;
            }

            public object GetValue(string name)
            {
                // TryGetValue leaves value null when the name is missing, so a missing name and a
                // null-valued name read the same.
                settings.Values.TryGetValue(name, out var value);
                return value;
            }
        }

        public sealed class Updater : IDisposable
        {
            private readonly IDynamicSettingsSourceUpdater sourceUpdater;
            private DynamicSettings settings;

            public Updater(DynamicSettings settings, IDynamicSettingsSourceUpdater sourceUpdater)
            {
                this.settings = settings;
                this.sourceUpdater = sourceUpdater;
            }

            public void SetValue(string name, object value)
            {
                // Replaces only the updater's own reference. The source is untouched until
                // SaveAsync.
                settings = settings.With(name, value);
            }

            public void SetSetting(string name, object value)
            {
                SetValue(name, value);
            }

            public Task SaveAsync(CancellationToken cancellationToken)
            {
                // Hands over the whole set, not only the changed names. It can be called more than
                // once.
                return sourceUpdater.UpdateAsync(settings, cancellationToken);
            }

            /// <summary>
            /// Disposing neither saves nor reverts the changes made so far.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }

    public static class GlobalAppSettingsSnapshotExtensions
    {
        /// <summary>
        /// No setting names the folders: both are the default data folder.
        /// </summary>
        public static string GetDatabaseFolderPath(this IGlobalAppSettingsSnapshot snapshot)
        {
            // The snapshot is ignored. Each call returns the process's current directory at that
            // moment.
            return AppPaths.GetDefault().DataDirectory;
        }

        public static string GetUserProfileFolderPath(this IGlobalAppSettingsSnapshot snapshot)
        {
            return AppPaths.GetDefault().DataDirectory;
        }
    }
}
