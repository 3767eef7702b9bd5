/*
 * Reads time sheets and tag shortcuts from the source SQL Server CE database, turning each row's
 * JSON Data column into an object. Both methods are lazy iterators that open their own connection
 * and keep it open while the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceTimeSheet> ReadTimeSheets(CancellationToken cancellationToken)
        {
            // Because this is an iterator, the cancellation check runs on the first MoveNext, not
            // when the method is called.
            cancellationToken.ThrowIfCancellationRequested();
            using (NamedScope.Begin("", null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                // Rows flagged as deleted are skipped, so only live time sheets are migrated.
                string query = @"SELECT [Data]
FROM [dbo].[TimeSheets]
WHERE [IsDeleted] = 0";
                foreach (object[] row in connection.Query(query, Array.Empty<KeyValuePair<string, object>>()))
                {
                    string data = row[0].As<string>();
                    // Each row is yielded while the connection is still open, and disposing the
                    // enumerator early closes it.
                    yield return (JsonConvert.DeserializeObject<SourceTimeSheet>(data, JsonSerializerSettingsFactory.Create()));
                }
            }
        }
        
        public IEnumerable<SourceTagShortcut> ReadTagShortcuts(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (NamedScope.Begin("", null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                // Unlike time sheets, this table has no deletion filter, so every row is read.
                string query = @"SELECT [Data]
FROM [dbo].[TagShortcuts]";
                foreach (object[] row in connection.Query(query, Array.Empty<KeyValuePair<string, object>>()))
                {
                    string data = row[0].As<string>();
                    yield return JsonConvert.DeserializeObject<SourceTagShortcut>(data, JsonSerializerSettingsFactory.Create());
                }
            }
        }
    }
}
