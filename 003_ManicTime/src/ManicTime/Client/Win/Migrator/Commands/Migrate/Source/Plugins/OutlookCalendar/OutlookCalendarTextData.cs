/*
 * Holds Outlook Calendar plugin settings, which FromXml builds from XML: a list of OutlookCalendar
 * entries, each with a name, a color and an id, plus timeline-level options.
 */
using System;

using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar
{
    [Serializable]
    public class OutlookCalendar
    {
        public string Name { get; set; }

        public int Color { get; set; }

        public string OutlookCalendarId { get; set; }
    }

    [Serializable]
    public class OutlookCalendarTextData
    {
        public List<OutlookCalendar> OutlookCalendars { get; set; }

        /// <summary>
        /// Nullable, so null is a third state next to true and false.
        /// </summary>
        public bool? UseCategories { get; set; }

        public string ApplicationName { get; set; }

        public int TimelineColor { get; set; }

        public static OutlookCalendarTextData FromXml(string xml) => TextDataXml.Read<OutlookCalendarTextData>(xml);
    }
}
