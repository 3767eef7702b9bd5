/*
 * Parses an Exchange calendar timeline's XML text data and copies its calendar name, user name,
 * server address and calendar id into a new property map under the target's key names. All four
 * keys are written even when their values are null, and the method always returns true.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar
{
    public static class ExchangeCalendarHelper
    {
        public static bool MigrateTargetValues(string textData,
            out Dictionary<string, object> properties)
        {
            var sourceTextDataTarget = Source.Plugins.ExchangeCalendar.Dto.ExchangeCalendarTextData.FromXml(textData);

            var propertiesTemp = new Dictionary<string, object>();

            propertiesTemp.Add("CalendarName", sourceTextDataTarget.CalendarName);
            propertiesTemp.Add("Username", sourceTextDataTarget.Username);
            propertiesTemp.Add("ExchangeServerAddress", sourceTextDataTarget.ExchangeServerAddress);
            propertiesTemp.Add("CalendarId", sourceTextDataTarget.CalendarId);
        
            properties = propertiesTemp;

            return true;
        }
    }
}
