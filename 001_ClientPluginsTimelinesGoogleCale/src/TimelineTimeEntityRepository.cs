using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// The store of the timeline's time entities, handed to its TimelineType; it keeps the plug-in's
    /// context, whose data directory holds them.
    /// </summary>
    public class TimelineTimeEntityRepository
    {
        private readonly PluginContext pluginContext;

        public TimelineTimeEntityRepository(PluginContext pluginContext)
        {
            this.pluginContext = pluginContext;
        }
    }
}
