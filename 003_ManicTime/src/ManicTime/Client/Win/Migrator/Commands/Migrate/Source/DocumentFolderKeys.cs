/*
 * Maps the website and file document types between hashes, raw type strings and display names.
 * Hashes of DocumentTypes.WebSite and DocumentTypes.File become the public WebSites and Files
 * fields, and three static tables link those hashes, the raw type strings and the names in Keys.
 * Lookups return null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.DocumentTracking;
using Oblatix.ManicTime.Shared.Helpers;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class DocumentFolderKeys
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so these already hold
        /// the type strings when the hashes are made.
        /// </summary>
        static readonly string webSiteKey = DocumentTypes.WebSite;
        static readonly string fileKey = DocumentTypes.File;

        public static readonly string WebSites;
        public static readonly string Files;


        static readonly Dictionary<string, string> displayNameToKeyDictionary;
        static readonly Dictionary<string, string> keyHashToDisplayNameDictionary;
        static readonly Dictionary<string, string> keyHashToDisplayKeyDictionary;

        static DocumentFolderKeys()
        {
            WebSites = TextHelper.CreateHashString(webSiteKey);
            Files = TextHelper.CreateHashString(fileKey);

            displayNameToKeyDictionary = new Dictionary<string, string>();
            displayNameToKeyDictionary.Add(WebSites, webSiteKey);
            displayNameToKeyDictionary.Add(Files, fileKey);

            keyHashToDisplayNameDictionary = new Dictionary<string, string>();
            // This table is keyed by the raw type string, not a hash, so GetDisplayNameFromKeyHash
            // decodes the hash before looking it up.
            keyHashToDisplayNameDictionary.Add(webSiteKey, Keys.WebSites);
            keyHashToDisplayNameDictionary.Add(fileKey, Keys.Files);

            // Maps CreateHashString of each raw type to the public field built from the same type.
            keyHashToDisplayKeyDictionary =
                displayNameToKeyDictionary.ToDictionary(x => TextHelper.CreateHashString(x.Value), x => x.Key);
        }

        public static string GetDisplayKeyFromKeyHash(string keyHash)
        {
            keyHashToDisplayKeyDictionary.TryGetValue(keyHash, out var displayKey);

            return displayKey;
        }

        public static string GetDisplayNameFromKeyHash(string keyHash)
        {
            var name = TextHelper.GetTextFromHashString(keyHash);
            if (name != null)
            {
                return keyHashToDisplayNameDictionary.GetValueOrDefault(name);
            }
            return null;
        }

        public static string GetKeyHashFromKey(string key)
        {
            return TextHelper.CreateHashString(key);
        }
    }
}
