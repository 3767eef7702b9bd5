/*
 * Parses the XML text data of an Exchange conversation-history calls timeline and copies only its
 * user name and server address into a new property map. No other field of the parsed data is
 * carried over. Both keys are written even when null, and the method always returns true.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls
{
    public static class ExchangeConversationHistoryCallsHelper
    {
        public static bool MigrateTargetValues(string textData,
            out Dictionary<string, object> properties)
        {
            var sourceTextDataTarget = ExchangeConversationHistoryCallsTextData.FromXml(textData);

            var propertiesTemp = new Dictionary<string, object>();

            propertiesTemp.Add("Username", sourceTextDataTarget.Username);
            propertiesTemp.Add("ExchangeServerAddress", sourceTextDataTarget.ExchangeServerAddress);
        
            properties = propertiesTemp;

            return true;
        }
    }
}
