using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using Finkit.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        private SourceTables SourceDatabase => new SourceTables(this);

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
                    foreach (var row in connection.Query("SELECT * FROM [" + tableName + "]"))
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
        /// <summary>
        /// The rows of a query on a source connection, each as object[]; the reader is disposed
        /// when the enumeration ends.
        /// </summary>
        public static IEnumerable<object[]> Query(this SqlCeConnection connection, string sql, IEnumerable<KeyValuePair<string, object>> parameters = null)
            => Shared.Storage.Sqlite.SqliteConnectionHelper.EnumerateRows(connection.ExecuteReader(sql, parameters));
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
