namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// Records which time entries the plugin created, keyed by two string index values.
    /// </summary>
    public class SourceFreshBooksDailyTimeEntryPerProjectDocument
    {
        /// <summary>
        /// Entries listed here are treated as owned by the plugin, as opposed to entries created
        /// elsewhere.
        /// </summary>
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
    }
}
