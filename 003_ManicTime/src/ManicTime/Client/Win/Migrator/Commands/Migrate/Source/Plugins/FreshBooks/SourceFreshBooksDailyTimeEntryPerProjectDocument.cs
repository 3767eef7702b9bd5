/*
 * Holds one FreshBooks daily time-entry-per-project row. The constructor takes the row's id and
 * its stored JSON, and Json.NET copies each matching key onto the public properties. ProjectId is
 * a second name for Index2, so both read and write the same field.
 */
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    public class SourceFreshBooksDailyTimeEntryPerProjectDocument
    {
        private string[] _pluginOwnedTimeEntryIds;

        private string _index1;

        private string _index2;

        public string[] PluginOwnedTimeEntryIds
        {
        get
        {
        return this._pluginOwnedTimeEntryIds;
        }
        set
        {
        this._pluginOwnedTimeEntryIds=value;
        }
        }
        public string Index1
        {
        get
        {
        return this._index1;
        }
        set
        {
        this._index1=value;
        }
        }
        public string Index2
        {
        get
        {
        return this._index2;
        }
        set
        {
        this._index2=value;
        }
        }

        public const string TableName = "FreshBooksDailyTimeEntryPerProjectDocument";

        public string Key { get; set; }
        public int DocumentId { get; set; }

        /// <summary>
        /// The project of the entries, which Index2 holds.
        /// </summary>
        public string ProjectId { get => Index2; set => Index2 = value; }

        public string UserId { get; set; }
        public string StartDateTime { get; set; }
        public string EndDateTime { get; set; }
        public string Description { get; set; }
        public long LastChangeTime { get; set; }

        public SourceFreshBooksDailyTimeEntryPerProjectDocument()
        {
        }

        /// <summary>
        /// The row's id and its stored JSON (the entry ids and the two indexes).
        /// </summary>
        public SourceFreshBooksDailyTimeEntryPerProjectDocument(int id, int settingsId, string accessToken, string refreshToken,
            string createdAt, string modifiedAt, string jsonDictionary)
        {
            // DocumentId is set before the JSON is applied, so a DocumentId key in the JSON would
            // replace the row id.
            DocumentId = id;
            if (jsonDictionary != null)
            {
                // PopulateObject sets each settable property whose name matches a JSON key and
                // leaves the others at their defaults. A ProjectId key and an Index2 key both land
                // in _index2, and whichever comes later in the JSON wins. With null JSON, every
                // property except DocumentId keeps its default.
                JsonConvert.PopulateObject(jsonDictionary, this);
            }
        }
    }
}
