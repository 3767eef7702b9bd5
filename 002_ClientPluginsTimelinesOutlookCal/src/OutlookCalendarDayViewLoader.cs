/*
 * Loads Outlook calendar events for a day view in the background. BeginLoad returns at once, and a
 * thread-pool work item reads each timeline's events for the requested local-time range through
 * the importer. Each timeline is reported separately through the completion callback, with either
 * a result or the exception that stopped it.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    using Finkit.ManicTime.Client.Views.DayView;
    using Finkit.ManicTime.Plugins;
    using Finkit.ManicTime.Plugins.Activities;
    using Finkit.ManicTime.Plugins.Groups;
    using Finkit.ManicTime.Plugins.Timelines;
    using Finkit.ManicTime.Plugins.Folders;
    
    public partial class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory) {
            this.timelineEntityFactory = timelineEntityFactory;
        }
        
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
            {
                try {
                    foreach (var timeline in timelinesWithTimestamps.Keys) {
                        // A failure for one timeline is reported for that timeline alone with a
                        // null result, and the loop then moves on to the next timeline.
                        try {
                            var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
                            var dayViewResult = new DayViewLoadResult(OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories, () => timelineEntityFactory.Create<Group>(outlookCalendarTimeline), () => timelineEntityFactory.Create<Activity>(outlookCalendarTimeline), fromLocalTime, toLocalTime), new Folder[0], null);
                            // Called once per timeline on a pool thread with a single-entry
                            // dictionary; if the callback itself throws, the catch below calls it
                            // again for that timeline with a null result.
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => dayViewResult), null);
                        }
                        catch (Exception ex) {
                            LogError(ex);
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
                        }
                    }
                }
                catch (Exception ex) {
                    LogError(ex);
                    // Reports every timeline as failed, including any already reported inside the
                    // loop.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
                }
            });
        }
    }
}
