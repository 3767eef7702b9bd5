namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// One entry of a cached tag source: a set of tags plus optional notes.
    /// </summary>
    public class SourceTagSourceItem
    {
        private string[] _tags;

        private string _notes;

        /// <summary>
        /// Each element is one tag; order is kept as read.
        /// </summary>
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
    }
}
