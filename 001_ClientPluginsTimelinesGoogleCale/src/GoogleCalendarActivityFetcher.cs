using System;
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// The handler of the Google Calendar source: reads a timeline's chosen calendars for a range of
    /// days through GoogleCalendarImporter.
    /// </summary>
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly IServiceLocator serviceLocator;
        private readonly ITimelineEntityFactory timelineEntityFactory;

        public GoogleCalendarActivityFetcher(IServiceLocator serviceLocator, ITimelineEntityFactory timelineEntityFactory)
        {
            this.serviceLocator = serviceLocator;
            this.timelineEntityFactory = timelineEntityFactory;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var googleCalendarTimeline = (GoogleCalendarTimeline)timeline;
            // Resolved on use: the plug-in builds this fetcher before it registers the service.
            var importer = serviceLocator.GetInstance<GoogleCalendarImporter>();
            // Day numbers count whole days from 0001-01-01; endDate's day is included.
            return importer.GetEvents(googleCalendarTimeline.UserId,
                () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline),
                googleCalendarTimeline.CalendarsIds,
                new DateTime(startDate * TimeSpan.TicksPerDay), new DateTime((endDate + 1L) * TimeSpan.TicksPerDay));
        }
    }
}
