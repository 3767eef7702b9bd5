/*
 * Carries a FreshBooks tag source's settings in the target format: OAuth credentials, the project
 * list, the last work update range, rounding options, grouping and the per-project daily
 * documents. FreshBooksHelper fills it from the source settings and serializes it to JSON as the
 * tag source's stored settings.
 */
using Oblatix.ManicTime.Shared.TimeSheet;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public class FreshBooksTagSourceSettings
    {
        private FreshBooksOAuthCredentials freshBooksOAuthCredentials;
        /// <summary>
        /// Backs ProjectModelItems; the JSON produced by the helper uses the property name, not
        /// this field name.
        /// </summary>
        private FreshBooksProjectDto[] projects;
        private System.DateTime? lastWorkUpdateFrom;
        private System.DateTime? lastWorkUpdateTo;
        private bool enableRounding;
        private bool neverRoundToZero;
        private int roundingPrecisionInMinutes;
        private RoundingOption roundingOption;
        private FreshBooksSyncGroupOption groupByOption;
        private FreshBooksDailyTimeEntryPerProjectDocument[] documents;


        public FreshBooksOAuthCredentials FreshBooksOAuthCredentials
        {
            get { return this.freshBooksOAuthCredentials; }
            set { this.freshBooksOAuthCredentials = value; }
        }


        public FreshBooksProjectDto[] ProjectModelItems
        {
            get { return this.projects; }
            set { this.projects = value; }
        }


        /// <summary>
        /// Nullable, so either end of the range can be absent in the copied settings.
        /// </summary>
        public System.DateTime? LastWorkUpdateFrom
        {
            get { return this.lastWorkUpdateFrom; }
            set { this.lastWorkUpdateFrom = value; }
        }


        public System.DateTime? LastWorkUpdateTo
        {
            get { return this.lastWorkUpdateTo; }
            set { this.lastWorkUpdateTo = value; }
        }


        public bool EnableRounding
        {
            get { return this.enableRounding; }
            set { this.enableRounding = value; }
        }


        public bool NeverRoundToZero
        {
            get { return this.neverRoundToZero; }
            set { this.neverRoundToZero = value; }
        }


        /// <summary>
        /// Read alongside EnableRounding and RoundingOption; the helper copies a value even when
        /// rounding is disabled.
        /// </summary>
        public int RoundingPrecisionInMinutes
        {
            get { return this.roundingPrecisionInMinutes; }
            set { this.roundingPrecisionInMinutes = value; }
        }


        public RoundingOption RoundingOption
        {
            get { return this.roundingOption; }
            set { this.roundingOption = value; }
        }


        public FreshBooksSyncGroupOption GroupByOption
        {
            get { return this.groupByOption; }
            set { this.groupByOption = value; }
        }


        /// <summary>
        /// Each entry is keyed by a date_Project_id index; the helper fills this from the source
        /// database rather than from the source settings JSON.
        /// </summary>
        public FreshBooksDailyTimeEntryPerProjectDocument[] Documents
        {
            get { return this.documents; }
            set { this.documents = value; }
        }


        public FreshBooksTagSourceSettings() { }
    }
}
