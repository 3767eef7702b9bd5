/*
 * Parses an Outlook calendar timeline's XML text data and copies its application name and timeline
 * color into a new map under the keys Application and TimelineColor. Null values are still added,
 * and the result is always true.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;
using System.Collections.Generic;


namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar
{
    public static class OutlookCalendarHelper
    {
        public static bool MigrateTargetValues(string textData,
            out Dictionary<string, object> properties)
        {
            var sourceTextDataTarget = OutlookCalendarTextData.FromXml(textData);

            var propertiesTemp = new Dictionary<string, object>();

            propertiesTemp.Add("Application", sourceTextDataTarget.ApplicationName);
            propertiesTemp.Add("TimelineColor", sourceTextDataTarget.TimelineColor);

            properties = propertiesTemp;

            return true;
        }
    }
}
