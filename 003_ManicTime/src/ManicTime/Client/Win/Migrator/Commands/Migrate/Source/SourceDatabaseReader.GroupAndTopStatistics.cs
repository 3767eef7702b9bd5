/*
 * Streams two kinds of statistics rows from the source SQL Server Compact database as lazy
 * iterators that each open a connection, run query text from StringTable and map result columns by
 * position into records. Both run in a scope named by the same StringTable key and check
 * cancellation before opening and before each row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceDbGroupStatistics> EnumerateSourceDbGroupStatistics(CancellationToken ct = default)
        {
            // Being an iterator, this check and the connection opening run only once enumeration
            // starts, not at the call.
            ct.ThrowIfCancellationRequested();
            string text = StringTable.Get(16180);
            using (NamedScope.Begin(StringTable.Get(16380), null))
            using (SqlCeConnection connection = OpenConnection(ct))
            {
                foreach (object[] array in SqliteConnectionHelper.EnumerateRows(SqliteConnectionHelper.CreateCommand(connection, text, Array.Empty<KeyValuePair<string, object>>())))
                {
                    ct.ThrowIfCancellationRequested();
                    // Column 0 becomes GroupId and column 1 Value, so the query must return them
                    // in that order; the connection stays open until enumeration ends or the
                    // enumerator is disposed.
                    yield return new SourceDbGroupStatistics
                    {
                        GroupId = array[0].As<int>(),
                        Value = array[1].As<string>()
                    };
                }
            }
        }

        public IEnumerable<SourceDbTopStatistics> EnumerateSourceDbTopStatistics(CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            string text = StringTable.Get(16346);
            using (NamedScope.Begin(StringTable.Get(16380), null))
            using (SqlCeConnection connection = OpenConnection(ct))
            {
                foreach (object[] array in SqliteConnectionHelper.EnumerateRows(SqliteConnectionHelper.CreateCommand(connection, text, Array.Empty<KeyValuePair<string, object>>())))
                {
                    ct.ThrowIfCancellationRequested();
                    // Same positional mapping over four columns: TimelineId, GroupId, Value,
                    // Duration.
                    yield return new SourceDbTopStatistics
                    {
                        TimelineId = array[0].As<int>(),
                        GroupId = array[1].As<int>(),
                        Value = array[2].As<string>(),
                        Duration = array[3].As<long>()
                    };
                }
            }
        }
    }
}
