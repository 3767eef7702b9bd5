namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Iterator method, so nothing runs until the first MoveNext; the connection opens then and
        /// closes only when enumeration ends or the enumerator is disposed, so callers must finish
        /// or dispose the sequence.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics.SourceDbStatistics> GetAllStatistics(global::System.Threading.CancellationToken token)
        {
            // The scopes are disposed in reverse order, so the connection closes before the outer
            // scope ends.
            using (ConnectionFactory2.Create(StringTable.Get(15390), null))
            using (global::System.Data.SqlServerCe.SqlCeConnection connection = ConnectionFactory.CreateConnection(this, token))
            {
                // Checked once before the query so a token already cancelled never starts the
                // reader.
                token.ThrowIfCancellationRequested();
                foreach (object[] row in CommandBuilder.ExecuteReader(connection, "SELECT Id, Time, StatisticsGroupId, Type, Value, CreatedAtUTC, Timezone FROM Statistics", global::System.Array.Empty<global::System.Collections.Generic.KeyValuePair<string, object>>()))
                {
                    // Checked before each row, so cancellation stops between rows, never in the
                    // middle of one; the current row is not yielded.
                    token.ThrowIfCancellationRequested();
                    yield return new global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics.SourceDbStatistics
                    {
                        Id = ValueReader.Read(row[0]),
                        Time = NullableValueReader.Read(row[1], null),
                        StatisticsGroupId = ValueReader.Read(row[2]),
                        Type = ValueParser.Parse(row[3]),
                        Value = NullableValueReader.Read(row[4], null),
                        CreatedAtUTC = ValueReader.Read(row[5]),
                        Timezone = ValueConverter.Convert(row[6])
                    };
                }
            }
        }

        /// <summary>
        /// Same deferred, single-connection pattern as GetAllStatistics; each enumeration opens a
        /// new connection and reruns the query.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics.SourceDbStatisticsGroup> GetAllStatisticsGroups(global::System.Threading.CancellationToken token)
        {
            using (ConnectionFactory2.Create(StringTable.Get(15626), null))
            using (global::System.Data.SqlServerCe.SqlCeConnection connection = ConnectionFactory.CreateConnection(this, token))
            {
                token.ThrowIfCancellationRequested();
                foreach (object[] row in CommandBuilder.ExecuteReader(connection, "SELECT Id, GroupId, TimeFrom, TimeTo, UpdatedAtUTC, IsActive, CreatedAtUTC, Timezone FROM StatisticsGroup", global::System.Array.Empty<global::System.Collections.Generic.KeyValuePair<string, object>>()))
                {
                    token.ThrowIfCancellationRequested();
                    yield return new global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics.SourceDbStatisticsGroup
                    {
                        Id = ValueReader.Read(row[0]),
                        GroupId = NullableValueReader.Read(row[1], null),
                        TimeFrom = ValueReader.Read(row[2]),
                        TimeTo = ValueReader.Read(row[3]),
                        UpdatedAtUTC = ValueConverter.Convert(row[4]),
                        IsActive = ValueReader.Read(row[5]),
                        CreatedAtUTC = ValueReader.Read(row[6]),
                        Timezone = ValueConverter.Convert(row[7])
                    };
                }
            }
        }

        /// <summary>
        /// Returns only groups that are still open, meaning rows whose TimeTo is NULL.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics.SourceDbGroupStatisticsGroup> GetAllGroupStatisticsGroups(global::System.Threading.CancellationToken token)
        {
            using (ConnectionFactory2.Create(StringTable.Get(15421), null))
            using (global::System.Data.SqlServerCe.SqlCeConnection connection = ConnectionFactory.CreateConnection(this, token))
            {
                token.ThrowIfCancellationRequested();
                // Sorted newest UpdatedAtUTC first, so a consumer that takes the first row gets
                // the most recently updated open group. A table with no open group yields an empty
                // sequence rather than throwing.
                foreach (object[] row in CommandBuilder.ExecuteReader(connection, "SELECT GroupId, GroupName, DateHour, GroupChangedAt\r\n                                    \tFROM StatisticsGroup \r\n                                    \tWHERE TimeTo IS NULL \r\n                                    \tORDER BY UpdatedAtUTC DESC", global::System.Array.Empty<global::System.Collections.Generic.KeyValuePair<string, object>>()))
                {
                    token.ThrowIfCancellationRequested();
                    yield return new global::ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics.SourceDbGroupStatisticsGroup
                    {
                        GroupId = ValueReader.Read(row[0]),
                        GroupName = ValueReader.Read(row[1]),
                        DateHour = ValueConverter.Convert(row[2]),
                        GroupChangedAt = ValueConverter.Convert(row[3])
                    };
                }
            }
        }
    }
}
