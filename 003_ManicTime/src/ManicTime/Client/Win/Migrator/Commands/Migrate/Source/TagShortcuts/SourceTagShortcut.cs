/*
 * Holds one tag shortcut, which Read builds by deserializing the row's JSON.
 */
using Finkit.ManicTime.Shared.Database;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts
{
    public class SourceTagShortcut
    {
        private string[] _tagGroups;

        private string _notes;

        private char _key;

        public string[] TagGroups
        {
        get
        {
        return this._tagGroups;
        }
        set
        {
        this._tagGroups=value;
        }
        }
        public string Notes
        {
        get
        {
        return this._notes;
        }
        set
        {
        this._notes=value;
        }
        }
        /// <summary>
        /// A char, so the JSON must hold a single character here for deserialization to work.
        /// </summary>
        public char Key
        {
        get
        {
        return this._key;
        }
        set
        {
        this._key=value;
        }
        }

        /// <summary>
        /// One row of SELECT * FROM TagShortcuts: id, the shortcut as JSON.
        /// </summary>
        public static SourceTagShortcut Read(SourceDataReader record)
        {
            return JsonConvert.DeserializeObject<SourceTagShortcut>(record.GetString(1), JsonSerializerSettingsFactory.Create());
        }
    }
}
