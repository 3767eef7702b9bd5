/*
 * Parses a Moves timeline's XML text data and maps MovesData to the Location key and Credential to
 * the Username key of a new property map. Both keys are added even when null, and the method
 * always returns true.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves
{
    public static class MovesHelper
    {
        public static bool MigrateTargetValues(string textData,
            out Dictionary<string, object> properties)
        {
            var sourceTextDataTarget = MovesTextData.FromXml(textData);

            var propertiesTemp = new Dictionary<string, object>();

            propertiesTemp.Add("Location", sourceTextDataTarget.MovesData);
            propertiesTemp.Add("Username", sourceTextDataTarget.Credential);

            properties = propertiesTemp;

            return true;
        }
    }
}
