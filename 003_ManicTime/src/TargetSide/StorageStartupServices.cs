// Target side (the new store): the storage start-up services.
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using Shared.Storage.Databases;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;

namespace Shared.Storage
{
    /// <summary>
    /// Points both SQLite providers at the connection string that the configuration step wrote.
    /// </summary>
    public class StorageConfigurationService : IStartupService
    {
        private readonly GlobalAppSettings globalAppSettings;
        private readonly SqliteSqlDatabaseProvider sqlDatabaseProvider;
        private readonly SqliteDocumentDatabaseProvider documentDatabaseProvider;

        public StorageConfigurationService(GlobalAppSettings globalAppSettings, SqliteSqlDatabaseProvider sqlDatabaseProvider, SqliteDocumentDatabaseProvider documentDatabaseProvider)
        {
            this.globalAppSettings = globalAppSettings;
            this.sqlDatabaseProvider = sqlDatabaseProvider;
            this.documentDatabaseProvider = documentDatabaseProvider;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var connectionString = globalAppSettings.GetStringValue(GlobalAppSettings.ClientId);
            // Both providers get the same string, so the SQL and document databases open one file.
            // This must run before any service calls GetSqlDatabase, which would otherwise use a
            // ConnectionString that was never set.
            sqlDatabaseProvider.ConnectionString = connectionString;
            documentDatabaseProvider.ConnectionString = connectionString;
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // There is nothing to undo on stop, so this returns a completed task.
            return Task.FromResult(true);
        }
    }
}

namespace Shared.Storage.DatabaseInitialization
{
    /// <summary>
    /// Creates the tables of the new store that do not depend on a change log: the documents of all
    /// stores, the named sequences and the entity key index.
    /// </summary>
    public class DatabaseInitializationService : IStartupService
    {
        /// <summary>
        /// IF NOT EXISTS lets these statements run on every start without failing. Documents are
        /// unique per (type, id) and indexed by (type, key). The entity key index has all four
        /// columns in its primary key, so an identical mapping cannot be stored twice.
        /// </summary>
        private static readonly string[] CreateStatements =
        {
            "CREATE TABLE IF NOT EXISTS documents (type TEXT NOT NULL, id INTEGER NOT NULL, key TEXT, json TEXT NOT NULL, timestamp TEXT, updated_utc TEXT, PRIMARY KEY (type, id))",
            "CREATE INDEX IF NOT EXISTS documents_key ON documents (type, key)",
            "CREATE TABLE IF NOT EXISTS last_sequence (name TEXT NOT NULL PRIMARY KEY, value INTEGER NOT NULL)",
            "CREATE TABLE IF NOT EXISTS entity_key_index (entity_type TEXT NOT NULL, entity_key TEXT NOT NULL, storage_id TEXT NOT NULL, entity_id INTEGER NOT NULL, PRIMARY KEY (entity_type, entity_key, storage_id, entity_id))"
        };

        private readonly SqliteSqlDatabaseProvider sqlDatabaseProvider;

        public DatabaseInitializationService(SqliteSqlDatabaseProvider sqlDatabaseProvider)
        {
            this.sqlDatabaseProvider = sqlDatabaseProvider;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // All the statements run in one transaction. If any of them throws, Commit is never
            // reached and disposing rolls back the ones before it.
            using (var transaction = await sqlDatabaseProvider.GetSqlDatabase().BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                foreach (var statement in CreateStatements)
                    await transaction.ExecuteAsync(statement, new DbQueryParameter[0], cancellationToken).ConfigureAwait(false);
                transaction.Commit();
            }
            return StartupServiceStartResult.Success;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }
}
