/*
 * Converts a Google Calendar API Event into a flat event with plain start and end times and an
 * all-day flag. FromGoogleEvent copies the text fields as they are. For each end of the event it
 * uses the timed value when one is present, and otherwise parses the date-only string.
 */
using System;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarEvent
    {
        public string Id { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public String Summary { get; set; }

        public String Description { get; set; }

        public String Location { get; set; }

        public bool IsAllDay { get; set; }

        /// <summary>
        /// Both googleEvent.Start and googleEvent.End are dereferenced, so each must be set on the
        /// incoming event.
        /// </summary>
        public static CalendarEvent FromGoogleEvent(Event googleEvent)
        {
            var calEvent = new CalendarEvent();

            calEvent.Id = googleEvent.Id;
            calEvent.Summary = googleEvent.Summary;
            calEvent.Location = googleEvent.Location;
            calEvent.Description = googleEvent.Description;

            DateTime? googleEventTime = googleEvent.Start.DateTime;
            // IsAllDay is true for date-only events, which have no Start.DateTime, and false for
            // timed ones.
            calEvent.IsAllDay = googleEventTime == null
                ? true
                : false;

            googleEventTime = googleEvent.Start.DateTime;
            // A date-only string carries no time zone, so RoundtripKind yields midnight with
            // DateTimeKind Unspecified, while a timed value is taken as the API's DateTime gives
            // it.
            calEvent.StartTime = googleEventTime == null
                ? DateTime.Parse(googleEvent.Start.Date, null,
                    System.Globalization.DateTimeStyles.RoundtripKind)
                : googleEventTime.Value;

            googleEventTime = googleEvent.End.DateTime;
            calEvent.EndTime = googleEventTime == null
                ? DateTime.Parse(googleEvent.End.Date, null,
                    System.Globalization.DateTimeStyles.RoundtripKind)
                : googleEventTime.Value;

            return calEvent;
        }
    }
}
