/*
 * Parses a Google calendar timeline's XML text data into a view timeline key and a property map.
 * The parsed TimelineKey is used twice, as the key and as the Username property. CalendarName maps
 * to Name and GroupColor to ColorId, and the method always returns true.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar;
using System.Collections.Generic;


namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar
{
    public static class GoogleCalendarHelper
    {
        public static bool MigrateTargetValues(string textData,
            out string viewTimelineKey,
            out Dictionary<string, object> properties)
        {
            // The view key comes from the parsed TimelineKey, so it replaces the key that was passed
            // in.
            var sourceTextDataTarget = GoogleCalendarTextData.FromXml(textData);

            viewTimelineKey = sourceTextDataTarget.TimelineKey;

            var propertiesTemp = new Dictionary<string, object>();

            propertiesTemp.Add("Name", sourceTextDataTarget.CalendarName);
            propertiesTemp.Add("Username", sourceTextDataTarget.TimelineKey);
            propertiesTemp.Add("ColorId", sourceTextDataTarget.GroupColor);

            properties = propertiesTemp;

            return true;
        }
    }
}
