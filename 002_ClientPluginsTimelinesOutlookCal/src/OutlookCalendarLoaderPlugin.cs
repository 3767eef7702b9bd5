/*
 * Registers everything the Outlook calendar source needs, all under the one type name and all
 * inside the constructor, so nothing is available until the plugin is built. It registers a
 * timeline factory and the timeline type, which share one TimelineType instance. It also registers
 * an entity factory, a day view loader, an editor, the source information and an activity fetcher.
 */
using System.Windows;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.DayViews;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.Threading;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Entry point of the plugin. Registers the timeline type, its editor, day view loader,
    /// source information and activity fetcher.
    /// </summary>
    [Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        private readonly ITranslator translator;
        /// <summary>
        /// Translation key used both to look up the localized display name and as the generic type
        /// name of every created timeline.
        /// </summary>
        private const string LngName = "ManicTime.Plugin.OutlookCalendar.Name";

        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        /// <summary>
        /// Also prefixes the stored update interval key in OutlookCalendarTimeline, so
        /// "ManicTime/OutlookCalendar" + "Timeline/UpdateInterval" yields
        /// "ManicTime/OutlookCalendarTimeline/UpdateInterval", beside the other stored settings;
        /// changing this value moves where settings are looked up.
        /// </summary>
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarLoaderPlugin(IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext)
        {
            this.translator = translator;

            // The display name is a lambda, so the translation is fetched each time it is asked
            // for rather than fixed at startup.
            var timelineType = new TimelineType(pluginContext, TimelineTypeName, () => translator.Get(LngName));
            // The factory closes over the timelineType created above, so every timeline it makes
            // shares that single instance.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new OutlookCalendarTimeline(timelineType, TimelineTypeName,
                LngName, timeline => timeline.TypeName));
            timelineTypeRegistry.RegisterTimelineType(timelineType);

            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName,
                () => new SingleGroupActivity(null));

            // Built once here and registered below, so one loader instance serves every timeline
            // of this type.
            var dayViewLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();

            sourceTypeRegistry.RegisterTimelineDayViewLoader(TimelineTypeName, dayViewLoader);

            // Editor
            sourceTypeRegistry.RegisterSourceTimelineEditor(TimelineTypeName,
                serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>);

            // Information and instructions for users
            sourceTypeRegistry.RegisterSourceTimelineInformationFactory(
                new SourceType(TimelineTypeName, () => translator.Get(LngName), SourceTypeCategory.Calendar)
                    .AddHelpTopic(WebTopics.HelpAddOutlookTimeline)
                    .AddLineText("SourceInfo.OutlookCalendar")
                    .AddLink(() => translator.Get("SourceInfo.WindowsOnly")));

            // Add activity fetcher
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, objectBuilder.Build<OutlookCalendarActivityFetcher>());
        }
    }
}
