/*
 * Turns an entity's XML text data into name/value pairs, one per child element of the root,
 * produced lazily as the caller enumerates. Values are strings, except related activity ids, which
 * are replaced by the ids they map to.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Oblatix.ManicTime.Shared.Helpers;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public static class SourceEntityTextDataHelper
    {
        public static IEnumerable<KeyValuePair<string, object>> GetMappedValuesFromTextData(string textData, Dictionary<int, int> relatedActivityIdMap)
        {
            // Only one leading byte order mark is removed before parsing.
            if (!string.IsNullOrEmpty(textData) && textData[0] == UnicodeConstants.ByteOrderMark)
            {
                textData = textData.Substring(1);
            }

            // Null or empty text yields an empty sequence; parsing runs on first enumeration, so
            // bad XML throws there.
            var rootElement = string.IsNullOrEmpty(textData) ? null : XDocument.Parse(textData).Root;
            if (rootElement == null)
            {
                yield break;
            }

            foreach (var xElement in rootElement.Elements())
            {
                // Self-closing elements and elements marked with the null value type produce no
                // pair.
                if (xElement.IsEmpty ||
                    xElement.Attribute(XmlConstants.ValueType).Value == XmlConstants.NullValue)
                {
                    continue;
                }

                int relatedActivityId;
                object value;

                if (xElement.Attribute(XmlConstants.ValueType).Value == XmlConstants.RelatedActivityIdValue)
                {
                    if (!int.TryParse(xElement.Value, out relatedActivityId))
                    {
                        continue;
                    }
                    // An id that fails to parse or is not in the map drops the element; for
                    // example "17" with a map of 17 to 42 yields the int 42.
                    if (!relatedActivityIdMap.ContainsKey(relatedActivityId))
                    {
                        continue;
                    }

                    value = relatedActivityIdMap[relatedActivityId];
                }
                else
                {
                    value = xElement.Value;
                }

                yield return new KeyValuePair<string, object>(
                    xElement.Attribute(XmlConstants.Name).Value, value);
            }
        }
    }
}
