/*
 * Opens the new store's SQLite file and runs SQL on it inside transactions. The factory builds a
 * connection string, which is set on a provider; GetSqlDatabase wraps that string in a
 * SqliteSqlDatabase. Each BeginTransactionAsync opens a new connection and returns an object that
 * owns both the connection and its transaction, which runs commands, queries and inserts until
 * Commit and Dispose. Work not committed before Dispose is rolled back. SqliteSequence builds
 * named counters on top of such a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite
{
    public interface ISqliteConnectionStringFactory
    {
        string CreateConnectionString(string databaseFilePath, string password, bool createIfMissing);
    }

    public class SqliteConnectionStringFactory : ISqliteConnectionStringFactory
    {
        /// <summary>
        /// Pooling stays off, so no connection holds the file once a transaction ends and the file
        /// can be moved. An empty password is left out.
        /// </summary>
        public string CreateConnectionString(string databaseFilePath, string password, bool createIfMissing)
        {
            // With ReadWrite alone, opening a file that does not exist fails; ReadWriteCreate
            // creates the file.
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = databaseFilePath,
                Mode = createIfMissing ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                Pooling = false
            };
            if (!string.IsNullOrEmpty(password))
                builder.Password = password;
            return builder.ToString();
        }
    }

    public interface ISqliteDatabaseProvider
    {
        string ConnectionString { get; set; }
    }

    /// <summary>
    /// Holds the connection string of the SQLite file and opens databases on it.
    /// </summary>
    public class SqliteDatabaseProvider : ISqliteDatabaseProvider
    {
        public string ConnectionString { get; set; }

        public ISqlDatabase GetSqlDatabase()
        {
            return GetSqlDatabase(ConnectionString);
        }

        public ISqlDatabase GetSqlDatabase(string connectionString)
        {
            return new SqliteSqlDatabase(connectionString);
        }
    }

    /// <summary>
    /// This empty subclass makes the SQL provider its own type, separate from the document
    /// provider, while both share the same behavior.
    /// </summary>
    public class SqliteSqlDatabaseProvider : SqliteDatabaseProvider
    {
    }

    /// <summary>
    /// Each transaction opens its own connection and closes it when disposed; a second writer waits
    /// for the first (busy timeout) rather than failing.
    /// </summary>
    public class SqliteSqlDatabase : ISqlDatabase
    {
        static SqliteSqlDatabase()
        {
            // The static constructor runs once, before the first instance is created, and sets up
            // the native SQLite layer that Microsoft.Data.Sqlite needs.
            SQLitePCL.Batteries.Init();
        }

        private readonly string connectionString;

        public SqliteSqlDatabase(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public async Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken)
        {
            // DefaultTimeout is in seconds, so each command may wait up to 60 seconds.
            var connection = new SqliteConnection(connectionString) { DefaultTimeout = 60 };
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            return new SqliteDatabaseTransaction(connection, connection.BeginTransaction());
        }
    }

    internal class SqliteDatabaseTransaction : IDatabaseTransaction
    {
        private readonly SqliteConnection connection;
        private readonly SqliteTransaction transaction;

        public SqliteDatabaseTransaction(SqliteConnection connection, SqliteTransaction transaction)
        {
            this.connection = connection;
            this.transaction = transaction;
        }

        private SqliteCommand CreateCommand(string sql, IEnumerable<DbQueryParameter> parameters)
        {
            var command = connection.CreateCommand();
            // Microsoft.Data.Sqlite rejects a command on a connection with a pending transaction
            // unless the command names that transaction, so every command made here joins it.
            command.Transaction = transaction;
            command.CommandText = sql;
            // A null parameter list counts as empty. Each name gets an @ prefix so it matches
            // @name in the SQL, and a null value is bound as DBNull.
            foreach (var parameter in parameters ?? Enumerable.Empty<DbQueryParameter>())
                command.Parameters.AddWithValue("@" + parameter.Name, parameter.Value ?? DBNull.Value);
            return command;
        }

        public Task<int> ExecuteAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            using (var command = CreateCommand(sql, parameters))
                return command.ExecuteNonQueryAsync(cancellationToken);
        }

        public async Task<IReadOnlyList<object[]>> QueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            var rows = new List<object[]>();
            using (var command = CreateCommand(sql, parameters))
            using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
            {
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    // GetValues fills the array in column order. DBNull is then replaced with
                    // null, so callers only need to test for null. All rows are held in memory
                    // before the method returns.
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                }
            }
            return rows;
        }

        public async Task InsertAsync(DbTable table, DbRow[] rows, CancellationToken cancellationToken)
        {
            // The table's create statements run first, in the same transaction, so the table
            // exists before any insert.
            foreach (var statement in table.CreateStatements)
                await ExecuteAsync(statement, null, cancellationToken).ConfigureAwait(false);
            // Builds one INSERT with numbered parameters. Example: Columns (a, b) give INSERT INTO
            // t (a, b) VALUES (@p0, @p1), and value i of each row binds to p{i}, one statement per
            // row.
            var sql = $"INSERT INTO {table.Name} ({string.Join(", ", table.Columns)}) VALUES ({string.Join(", ", table.Columns.Select((c, i) => "@p" + i))})";
            foreach (var row in rows)
                await ExecuteAsync(sql, row.Values.Select((v, i) => DbQueryParameter.Create("p" + i, v)).ToArray(), cancellationToken).ConfigureAwait(false);
        }

        public void Commit()
        {
            transaction.Commit();
        }

        public void Dispose()
        {
            // The transaction is disposed before its connection, and disposing a transaction that
            // was never committed rolls it back.
            transaction.Dispose();
            connection.Dispose();
        }
    }
}

namespace Shared.Storage.Sqlite.DocumentDb
{
    public class SqliteDocumentDatabaseProvider : SqliteDatabaseProvider
    {
    }
}

namespace Shared.Storage.Sqlite.Sequences
{
    /// <summary>
    /// Named counters kept in the last_sequence table; each call takes the next id of its name.
    /// </summary>
    public class SqliteSequence
    {
        /// <summary>
        /// Reads the stored value and writes back one more, inside the caller's transaction, so the
        /// new value is kept or lost with that transaction. Example: a stored 41 becomes 42, which
        /// is written and returned, and a name not yet present is inserted with 1. The
        /// last_sequence table must already exist.
        /// </summary>
        public async Task<int> NextAsync(IDatabaseTransaction transaction, string name, CancellationToken cancellationToken)
        {
            var parameters = new[] { DbQueryParameter.Create("name", name) };
            var rows = await transaction.QueryAsync("SELECT value FROM last_sequence WHERE name = @name", parameters, cancellationToken).ConfigureAwait(false);
            var next = rows.Count == 0 ? 1 : Convert.ToInt32(rows[0][0]) + 1;
            await transaction.ExecuteAsync(
                rows.Count == 0 ? "INSERT INTO last_sequence (name, value) VALUES (@name, @value)" : "UPDATE last_sequence SET value = @value WHERE name = @name",
                new[] { parameters[0], DbQueryParameter.Create("value", next) },
                cancellationToken).ConfigureAwait(false);
            return next;
        }
    }
}
