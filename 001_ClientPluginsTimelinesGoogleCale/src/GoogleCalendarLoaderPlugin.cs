/*
 * Registers the Google Calendar timeline with the host when the plugin is constructed. One
 * GoogleCalendarService, built over a directory helper for the plugin context, is shared through
 * the service registry, and the importer is registered alongside it. The timeline type, its
 * timeline and entity factories, the fetcher as data handler, the source type with its help link,
 * and the setup wizard are all registered under the same TimelineTypeName key.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        /// <summary>
        /// Both names hold the same value, but the registrations below key only on
        /// TimelineTypeName.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string TimelineTypeNameTranslationKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext, IServiceRegistry serviceRegistry)
        {
            // The display name is passed as a lambda, so the translation is looked up each time it
            // is requested rather than once here.
            var timelineType = new TimelineType(new TimelineTimeEntityRepository(pluginContext), TimelineTypeName,
                () => translator.GetString(TimelineTypeNameTranslationKey), true);

            var fetcher = objectBuilder.Build<GoogleCalendarActivityFetcher>();
            var service = new GoogleCalendarService(new GoogleCalendarDirectoryHelper(pluginContext));
            serviceRegistry.RegisterInstance(service);
            serviceRegistry.RegisterInstance<GoogleCalendarImporter>();

            // Each call of this factory builds a new timeline over the single shared timelineType.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new GoogleCalendarTimeline(timelineType,
                TimelineTypeName, ((x) => x.Name)));
            timelineTypeRegistry.RegisterTimelineType(timelineType);
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName,
                () => new SingleGroupActivity(null));
            sourceTypeRegistry.RegisterHandler(TimelineTypeName, fetcher);
            // RecordingMode is set through an object initializer, and SetHelp is then chained onto
            // that same SourceType instance.
            sourceTypeRegistry.RegisterSourceType(new SourceType(TimelineTypeName,
                () => translator.GetString(TimelineTypeNameTranslationKey))
            {
                RecordingMode = RecordingMode.RequiresConfiguration
            }
                .SetHelp(WebTopics.HelpAddGoogleTimeline,
                    () => translator.GetString("GoogleCalendar.Help.Link")));
            // The editor is passed as a method group, so the wizard view model is resolved from
            // the service locator each time the registry calls it, not once during construction.
            sourceTypeRegistry.RegisterTimelineEditor(TimelineTypeName,
                serviceLocator.GetInstance<ClientPlugins.Timelines.GoogleCalendar.Wizard.AddGoogleCalendarTimelineViewModel>);
        }
    }
}
