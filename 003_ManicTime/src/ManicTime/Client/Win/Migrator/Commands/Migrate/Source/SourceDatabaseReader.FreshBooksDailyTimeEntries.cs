/*
 * Streams every row of the documentcontent table whose sid is 'DailyTimeEntryPerProject' as a
 * SourceFreshBooksDailyTimeEntryPerProjectDocument. The method is an iterator, so the connection
 * is opened only once enumeration starts and stays open until the caller finishes or disposes it.
 * Each row's JSON content is deserialized first, and then the row's sid and documentId columns set
 * Key and DocumentId.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDailyTimeEntryPerProjectDocuments(
            CancellationToken cancellationToken
        )
        {
            const string query =
                "SELECT [sid], [content], [documentId] " +
                "FROM [documentcontent] " +
                "WHERE [sid] = 'DailyTimeEntryPerProject'";

            using (NamedScope.Begin(nameof(GetFreshBooksDailyTimeEntryPerProjectDocuments), null))
            {
                // Cancellation is checked once, before the connection opens, and not again for
                // each row.
                cancellationToken.ThrowIfCancellationRequested();
                using (var connection = OpenConnection(cancellationToken))
                using (var enumerator = connection.Query(query).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var values = enumerator.Current;
                        var document = JsonConvert.DeserializeObject<SourceFreshBooksDailyTimeEntryPerProjectDocument>(values[1] as string, JsonSerializerSettingsFactory.Create());
                        document.Key = values[0] as string;
                        // documentId arrives as a decimal and is cast to int, so 42m gives 42 and
                        // a null gives 0.
                        document.DocumentId = (int)(values[2] as decimal? ?? default);
                        yield return document;
                    }
                }
            }
        }
    }
}
