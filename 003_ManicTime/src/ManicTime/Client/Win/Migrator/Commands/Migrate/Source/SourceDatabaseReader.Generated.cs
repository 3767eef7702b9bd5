/*
 * Streams the rows of three queries over the Statistics and StatisticsGroup tables of a SQL Server
 * Compact source database as typed objects. Each method is a lazy iterator: nothing runs until the
 * caller starts enumerating. At that point a named scope begins and OpenConnection supplies a
 * connection. Both are disposed when enumeration ends, when the enumerator is disposed early, or
 * when an exception escapes. The token is checked once before the query and again before each row,
 * so cancelling stops the stream with an OperationCanceledException.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public global::System.Collections.Generic.IEnumerable<global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics.SourceDbStatistics> GetAllStatistics(global::System.Threading.CancellationToken token)
        {
            using (NamedScope.Begin(StringTable.Get(15390), null))
            using (global::System.Data.SqlServerCe.SqlCeConnection connection = OpenConnection(token))
            {
                token.ThrowIfCancellationRequested();
                // The SQL has no parameters, so an empty parameter list is passed; each row
                // arrives as an object array in SELECT column order.
                foreach (object[] row in connection.Query("SELECT Id, Time, StatisticsGroupId, Type, Value, CreatedAtUTC, Timezone FROM Statistics", global::System.Array.Empty<global::System.Collections.Generic.KeyValuePair<string, object>>()))
                {
                    // Checked per row because the iterator pauses at each yield, so cancellation
                    // can arrive between rows while the connection is still open.
                    token.ThrowIfCancellationRequested();
                    yield return new global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics.SourceDbStatistics
                    {
                        // Indices follow the SELECT list, from row[0] as Id to row[6] as Timezone,
                        // so reordering columns in the query means changing these indices too.
                        Id = row[0].As<int>(),
                        Time = row[1].As<string>(),
                        StatisticsGroupId = row[2].As<int>(),
                        Type = row[3].As<int>(),
                        Value = row[4].As<string>(),
                        CreatedAtUTC = row[5].As<int>(),
                        Timezone = row[6].As<string>()
                    };
                }
            }
        }

        public global::System.Collections.Generic.IEnumerable<global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics.SourceDbStatisticsGroup> GetAllStatisticsGroups(global::System.Threading.CancellationToken token)
        {
            using (NamedScope.Begin(StringTable.Get(15626), null))
            using (global::System.Data.SqlServerCe.SqlCeConnection connection = OpenConnection(token))
            {
                token.ThrowIfCancellationRequested();
                // Same pattern as GetAllStatistics, here with eight columns read from
                // StatisticsGroup.
                foreach (object[] row in connection.Query("SELECT Id, GroupId, TimeFrom, TimeTo, UpdatedAtUTC, IsActive, CreatedAtUTC, Timezone FROM StatisticsGroup", global::System.Array.Empty<global::System.Collections.Generic.KeyValuePair<string, object>>()))
                {
                    token.ThrowIfCancellationRequested();
                    yield return new global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics.SourceDbStatisticsGroup
                    {
                        // row[0] through row[7] map in SELECT order, from Id to Timezone.
                        Id = row[0].As<int>(),
                        GroupId = row[1].As<string>(),
                        TimeFrom = row[2].As<int>(),
                        TimeTo = row[3].As<int>(),
                        UpdatedAtUTC = row[4].As<string>(),
                        IsActive = row[5].As<int>(),
                        CreatedAtUTC = row[6].As<int>(),
                        Timezone = row[7].As<string>()
                    };
                }
            }
        }

        public global::System.Collections.Generic.IEnumerable<global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics.SourceDbGroupStatisticsGroup> GetAllGroupStatisticsGroups(global::System.Threading.CancellationToken token)
        {
            using (NamedScope.Begin(StringTable.Get(15421), null))
            using (global::System.Data.SqlServerCe.SqlCeConnection connection = OpenConnection(token))
            {
                token.ThrowIfCancellationRequested();
                // Only rows whose TimeTo is NULL are returned, newest UpdatedAtUTC first. The
                // embedded line breaks and tabs are plain whitespace to SQL.
                foreach (object[] row in connection.Query("SELECT GroupId, GroupName, DateHour, GroupChangedAt\r\n                                    \tFROM StatisticsGroup \r\n                                    \tWHERE TimeTo IS NULL \r\n                                    \tORDER BY UpdatedAtUTC DESC", global::System.Array.Empty<global::System.Collections.Generic.KeyValuePair<string, object>>()))
                {
                    token.ThrowIfCancellationRequested();
                    yield return new global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics.SourceDbGroupStatisticsGroup
                    {
                        // Four columns map to indices 0 through 3 in the order the query lists
                        // them.
                        GroupId = row[0].As<int>(),
                        GroupName = row[1].As<int>(),
                        DateHour = row[2].As<string>(),
                        GroupChangedAt = row[3].As<string>()
                    };
                }
            }
        }
    }
}
