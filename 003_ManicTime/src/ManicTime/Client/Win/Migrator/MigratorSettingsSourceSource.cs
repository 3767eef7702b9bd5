/*
 * An in-memory settings source whose update swaps in the given settings object and finishes at
 * once.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator {
    public class MigratorSettingsSourceSource : MemorySettingsSource, IDynamicSettingsSourceUpdater {
        public MigratorSettingsSourceSource(DynamicSettings settings)
                : base(settings) {}

        /// <summary>
        /// Ignores the cancellation token and returns an already completed task.
        /// </summary>
        public Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken) {
            Settings = settings;
            return Task.FromResult<bool>(true);
        }
    }
}
