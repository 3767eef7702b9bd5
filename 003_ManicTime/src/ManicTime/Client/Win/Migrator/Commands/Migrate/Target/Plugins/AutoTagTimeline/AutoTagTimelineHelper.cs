/*
 * Turns an auto-tag timeline's XML text data into a property map for the target view timeline. The
 * source DTO parses the XML. Four keys are always written, and five optional ones only when their
 * values are non-null. The method always returns true, and any exception from FromXml reaches the
 * caller.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline
{
    public static class AutoTagTimelineHelper
    {
        public static bool MigrateTargetValues(string textData,
            out Dictionary<string, object> properties)
        {
            var sourceTextDataTarget = Source.Plugins.AutoTagTimeline.Dto.AutoTagTimelineTextData.FromXml(textData);

            var propertiesTemp = new Dictionary<string, object>();

            propertiesTemp.Add("Name", sourceTextDataTarget.Name);
            propertiesTemp.Add("Expression", sourceTextDataTarget.Expression);
            propertiesTemp.Add("RuleType", sourceTextDataTarget.RuleType);
            // A missing MinDuration becomes 30, while a stored value such as 10 is kept as is.
            propertiesTemp.Add("MinDuration", sourceTextDataTarget.MinDuration ?? 30);

            // Each optional key is added only when set, so an unset value leaves the key absent
            // instead of mapping it to null.
            if (sourceTextDataTarget.Monitored != null)
            {
                propertiesTemp.Add("Monitored", sourceTextDataTarget.Monitored);
            }

            if (sourceTextDataTarget.Category != null)
            {
                propertiesTemp.Add("Category", sourceTextDataTarget.Category);
            }

            if (sourceTextDataTarget.Icon != null)
            {
                propertiesTemp.Add("Icon", sourceTextDataTarget.Icon);
            }

            if (sourceTextDataTarget.Abbreviation != null)
            {
                propertiesTemp.Add("Abbreviation", sourceTextDataTarget.Abbreviation);
            }

            if (sourceTextDataTarget.IsActive != null)
            {
                propertiesTemp.Add("IsActive", sourceTextDataTarget.IsActive);
            }

            properties = propertiesTemp;

            // Every path that completes ends here, so success is always reported.
            return true;
        }
    }
}
