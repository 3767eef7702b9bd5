/*
 * Lists a calendar timeline's Outlook events one day at a time, newest day first, asking the
 * importer for each day's window and streaming the results as a lazy sequence.
 */
namespace ClientPlugins.Timelines.OutlookCalendar {
    using System.Collections;
    using System.Collections.Generic;

    using Finkit.ManicTime.Client.Plugins;
    using Finkit.ManicTime.Plugins;
    using Finkit.ManicTime.Plugins.Activities;
    using Finkit.ManicTime.Plugins.Groups;
    using Finkit.ManicTime.Plugins.Timelines;

    public partial class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        
        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory)  {
            this.timelineEntityFactory = timelineEntityFactory;
        }
        
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // Counts down, so startDate 10 and endDate 12 query days 12, 11 and 10; when startDate
            // is greater than endDate nothing is yielded.
            for (int day = endDate; day >= startDate; day--)
            {
                // The cast runs only once enumeration reaches the loop body, so a timeline of
                // another type fails then rather than when Enumerate is called.
                var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
                foreach (var activity in OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories, () => timelineEntityFactory.Create<Group>(outlookCalendarTimeline), () => timelineEntityFactory.Create<Activity>(outlookCalendarTimeline), FromDayNumber(day), FromDayNumber(day + 1)))
                {
                    yield return activity;
                }
            }
        }
    }
}
