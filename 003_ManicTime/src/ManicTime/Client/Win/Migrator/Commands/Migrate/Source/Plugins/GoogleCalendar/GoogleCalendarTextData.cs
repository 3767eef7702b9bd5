/*
 * Holds the settings of a Google Calendar timeline; FromXml passes the XML string to
 * TextDataXml.Read to build an instance of this type.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar
{
    [Serializable]
    public class GoogleCalendarTextData
    {
        public int GroupColor { get; set; }

        public string TimelineKey { get; set; }

        public string[] CalendarsToShow { get; set; }

        public string CalendarName { get; set; }

        public static GoogleCalendarTextData FromXml(string xml) => TextDataXml.Read<GoogleCalendarTextData>(xml);
    }
}
