using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// A timeline of Google Calendar events: the user id its credential is stored under and the ids
    /// of the calendars chosen for it.
    /// </summary>
    public class GoogleCalendarTimeline : Timeline
    {
        public const string SchemaName = "GoogleCalendarTimeline";

        public string UserId
        {
            get => GetPropertyValueOrDefault<string>("GoogleCalendarTimeline/UserId");
            set => SetValue("GoogleCalendarTimeline/UserId", value);
        }

        public string[] CalendarsIds
        {
            get => GetPropertyValueOrDefault<string[]>("GoogleCalendarTimeline/CalendarsIds");
            set => SetValue("GoogleCalendarTimeline/CalendarsIds", value);
        }

        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, SchemaName, getDefaultDisplayName)
        {
        }
    }
}
