/*
 * Registers a single AcrobatRetreiver with the host's service registry as a document retriever
 * when the plugin is constructed.
 */
using Finkit.ManicTime.Shared.Plugins;

namespace Plugins.Acrobat
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.IDocumentRetreiver>(new
                AcrobatRetreiver());
        }
    }
}
