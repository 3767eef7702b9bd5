/*
 * Translates the four computer usage states between their raw ManicTime/ key strings, the hash
 * strings TextHelper.CreateHashString makes from them, and short names. The static constructor
 * fills the public hash fields first and then builds three lookup tables from them; the lookup
 * methods only read those tables. GetDisplayKeyFromKeyHash matches a hash directly, while
 * GetDisplayNameFromKeyHash first turns the hash back into text.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Helpers;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public static class ComputerUsageKeys
    {
        /// <summary>
        /// Its 10 characters are cut from each raw key to get the short name.
        /// </summary>
        const string keyPostfix = "ManicTime/";
        const string activeKey = "ManicTime/Active";
        const string awayKey = "ManicTime/Away";
        const string sessionLockedKey = "ManicTime/SessionLocked";
        const string powerOffKey = "ManicTime/PowerOff";

        public static readonly string Active;
        public static readonly string Away;
        public static readonly string SessionLocked;
        public static readonly string PowerOff;


        static readonly Dictionary<string, string> displayNameToKeyDictionary;
        static readonly Dictionary<string, string> keyHashToDisplayNameDictionary;
        static readonly Dictionary<string, string> keyHashToDisplayKeyDictionary;

        static ComputerUsageKeys()
        {
            // These are assigned before the tables are built, because the tables use these fields
            // as keys and a null key would throw.
            Active = TextHelper.CreateHashString(activeKey);
            Away = TextHelper.CreateHashString(awayKey);
            SessionLocked = TextHelper.CreateHashString(sessionLockedKey);
            PowerOff = TextHelper.CreateHashString(powerOffKey);

            displayNameToKeyDictionary = new Dictionary<string, string>
            {
                { Active, activeKey },
                { Away, awayKey },
                { SessionLocked, sessionLockedKey },
                { PowerOff, powerOffKey }
            };

            // Despite its name, this map is keyed by the raw key string and yields the key's name
            // after its prefix, e.g. Away.
            keyHashToDisplayNameDictionary = new Dictionary<string, string>();
            keyHashToDisplayNameDictionary.Add(activeKey, activeKey.Substring(keyPostfix.Length));
            keyHashToDisplayNameDictionary.Add(awayKey, awayKey.Substring(keyPostfix.Length));
            keyHashToDisplayNameDictionary.Add(sessionLockedKey, sessionLockedKey.Substring(keyPostfix.Length));
            keyHashToDisplayNameDictionary.Add(powerOffKey, powerOffKey.Substring(keyPostfix.Length));

            // Keys come from CreateHashString of each raw key, and values are the public fields
            // made from that same raw key.
            keyHashToDisplayKeyDictionary =
                displayNameToKeyDictionary.ToDictionary(x => TextHelper.CreateHashString(x.Value), x => x.Key);
        }

        public static string GetDisplayKeyFromKeyHash(string keyHash)
        {
            // An unknown hash leaves displayKey null, and that null is returned.
            keyHashToDisplayKeyDictionary.TryGetValue(keyHash, out string displayKey);

            return displayKey;
        }

        public static string GetDisplayNameFromKeyHash(string keyHash)
        {
            string name = TextHelper.GetTextFromHashString(keyHash);
            // This succeeds only if the text equals a raw key: "ManicTime/Away" yields "Away", and
            // anything else yields null.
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
