/*
 * Read-only record of a source database's id, its instance name and whether that name is the
 * default, each set once by the constructor.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceDatabaseSettings
    {
        readonly string databaseId;
        readonly string instanceName;
        /// <summary>
        /// Nullable, so readers must handle null as well as true and false.
        /// </summary>
        readonly bool? isDefaultInstanceName;

        public string DatabaseId => databaseId;

        public string InstanceName => instanceName;

        public bool? IsDefaultInstanceName => isDefaultInstanceName;

        public SourceDatabaseSettings(string databaseId, string instanceName, bool? isDefaultInstanceName)
        {
            this.databaseId = databaseId;
            this.instanceName = instanceName;
            this.isDefaultInstanceName = isDefaultInstanceName;
        }
    }
}
