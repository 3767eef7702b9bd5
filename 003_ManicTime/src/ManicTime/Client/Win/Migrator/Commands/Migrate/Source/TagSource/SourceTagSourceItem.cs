/*
 * Holds one entry of a cached tag-source document: its tags, notes and a duration in seconds.
 */
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceTagSourceItem
    {
        private string[] _tags;

        private string _notes;

        /// <summary>
        /// [JsonProperty] makes Json.NET read and write this private field under the name
        /// DurationInSeconds. Without it the value would stay 0.
        /// </summary>
        [JsonProperty("DurationInSeconds")]
        private long _durationInSeconds;

        public string[] Tags
        {
        get
        {
        return this._tags;
        }
        set
        {
        this._tags=value;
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
        /// Returns the same array reference as the Tags property, not a copy.
        /// </summary>
        public string[] GetTags()
        {
            return this._tags;
        }

        /// <summary>
        /// The entry's duration as the cached document holds it; 0 when it holds none.
        /// </summary>
        public long GetDurationInSeconds()
        {
            return this._durationInSeconds;
        }
    }
}
