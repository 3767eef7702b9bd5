/*
 * Wraps a sequence of recent searches and names the settings entry it is stored under.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    public class SourceRecentSearches
    {
        private IEnumerable<SourceRecentSearch> _searches;

        /// <summary>
        /// Null until set. A lazy sequence is evaluated again each time it is enumerated.
        /// </summary>
        public IEnumerable<SourceRecentSearch> Searches
        {
        get
        {
        return this._searches;
        }
        set
        {
        this._searches=value;
        }
        }

        public const string SettingsKey = "RecentSearches";
    }
}
