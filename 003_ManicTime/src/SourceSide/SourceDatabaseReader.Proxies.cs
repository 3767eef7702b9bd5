using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using Finkit.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The names under which the reader partials open connections and run queries; each hands on to
    /// OpenConnection or to the connection's ExecuteReader, rows as object[].
    /// </summary>
    public partial class SourceDatabaseReader
    {
        private SourceTables SourceDatabase => new SourceTables(this);

        private static IEnumerable<object[]> Rows(SqlCeConnection connection, string sql, IEnumerable<KeyValuePair<string, object>> parameters)
            => Shared.Storage.Sqlite.SqliteConnectionHelper.EnumerateRows(connection.ExecuteReader(sql, parameters));

        internal static class ConnectionFactory
        {
            internal static SqlCeConnection gng(SourceDatabaseReader reader, CancellationToken cancellationToken) => reader.OpenConnection(cancellationToken);

            internal static SqlCeConnection Open(SourceDatabaseReader reader, CancellationToken cancellationToken) => reader.OpenConnection(cancellationToken);

            internal static SqlCeConnection CreateConnection(SourceDatabaseReader reader, CancellationToken cancellationToken) => reader.OpenConnection(cancellationToken);
        }

        internal static class CommandBuilder
        {
            internal static IEnumerable<object[]> gpk(SqlCeConnection connection, string sql, KeyValuePair<string, object>[] parameters) => Rows(connection, sql, parameters);

            internal static IEnumerable<object[]> Query(SqlCeConnection connection, string sql, KeyValuePair<string, object>[] parameters = null) => Rows(connection, sql, parameters);

            internal static IEnumerable<object[]> ExecuteRows(SqlCeConnection connection, string sql, KeyValuePair<string, object>[] parameters) => Rows(connection, sql, parameters);

            internal static IEnumerable<object[]> ExecuteReader(SqlCeConnection connection, string sql, KeyValuePair<string, object>[] parameters) => Rows(connection, sql, parameters);
        }

        internal static class SourceCommand
        {
            internal static IEnumerable<object[]> ExecuteReader(SqlCeConnection connection, string sql) => Rows(connection, sql, null);
        }

        /// <summary>
        /// Reads every row of one table, each mapped by the caller, on a connection of its own.
        /// </summary>
        private sealed class SourceTables
        {
            private readonly SourceDatabaseReader reader;

            internal SourceTables(SourceDatabaseReader reader)
            {
                this.reader = reader;
            }

            internal IEnumerable<T> Enumerate<T>(string tableName, CancellationToken cancellationToken, Func<object[], T> map)
            {
                cancellationToken.ThrowIfCancellationRequested();
                using (var connection = reader.OpenConnection(cancellationToken))
                {
                    foreach (var row in Rows(connection, "SELECT * FROM [" + tableName + "]", null))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        yield return map(row);
                    }
                }
            }
        }
    }

    public static class SourceConnectionExtensions
    {
        public static IEnumerable<object[]> Query(this SqlCeConnection connection, string sql)
            => Shared.Storage.Sqlite.SqliteConnectionHelper.EnumerateRows(connection.ExecuteReader(sql));
    }
}

namespace Shared.Storage.Sqlite
{
    // Only the source reader partials call it, on a source connection.
    public static class SqliteConnectionHelper
    {
        public static SourceDataReader CreateCommand(SqlCeConnection connection, string sql, KeyValuePair<string, object>[] parameters)
        {
            return connection.ExecuteReader(sql, parameters);
        }

        public static IEnumerable<object[]> EnumerateRows(SourceDataReader reader)
        {
            using (reader)
            {
                foreach (var row in reader)
                {
                    yield return row;
                }
            }
        }
    }
}
