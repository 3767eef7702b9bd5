/*
 * Holds one recent search: the text that was searched and the id of the timeline it applies to.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    public class SourceRecentSearch
    {
        private string _searchText;

        private int _timelineId;

        public string SearchText
        {
        get
        {
        return this._searchText;
        }
        set
        {
        this._searchText=value;
        }
        }
        /// <summary>
        /// An int with no null state, so an unset search reads timeline 0.
        /// </summary>
        public int TimelineId
        {
        get
        {
        return this._timelineId;
        }
        set
        {
        this._timelineId=value;
        }
        }
    }
}
