/*
 * Turns the calendars that GoogleCalendarService returns for a user and time window into host
 * activities, one per event that overlaps the window. The caller supplies the activity and group
 * factories, so every activity gets its own freshly created group carrying its calendar's title,
 * its id as unique key, and its color. Event times are clipped to the window before being set.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService service;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService)
        {
            service = googleCalendarService;
        }

        public Activity[] GetEvents(string userId, Func<Group> createGroup, Func<Activity> createActivity,
            string[] calendarIds, DateTime from, DateTime to)
        {
            // An event is kept when it overlaps the window inclusively, so one ending exactly at
            // from passes the filter and becomes a zero-length activity.
            return service.GetEvents(userId, from, to, calendarIds)
                .SelectMany(gcal => gcal.CalendarEvents
                    .Where(calEvt => calEvt.EndTime >= from && calEvt.StartTime <= to)
                    .Select(calEvt =>
                    {
                        var activity = createActivity();
                        activity.SetTitle(calEvt.Summary);

                        // When a location is present it follows the description after a blank
                        // line, and a null description concatenates as empty.
                        activity.SetProperty("Description",
                            calEvt.Description + (String.IsNullOrEmpty(calEvt.Location)
                                ? ""
                                : "\n\nLocation: " + calEvt.Location));
                        // Clipping example: with a 09:00–17:00 window, an 08:00–10:00 event
                        // becomes a 09:00–10:00 activity.
                        activity.SetStartTime(calEvt.StartTime < from ? from : calEvt.StartTime);
                        activity.SetEndTime(calEvt.EndTime > to ? to : calEvt.EndTime);
                        activity.SetIsFullDay(calEvt.IsAllDay);

                        var group = createGroup();
                        group.SetTitle(gcal.Title);
                        group.SetUniqueKey(gcal.Id);
                        group.SetColor(gcal.Color);
                        activity.AddGroup(group);
                        return activity;
                    })).ToArray();
        }
    }
}
