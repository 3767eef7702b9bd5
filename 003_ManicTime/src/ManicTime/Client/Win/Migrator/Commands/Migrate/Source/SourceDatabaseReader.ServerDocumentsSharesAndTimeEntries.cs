/*
 * Reads rows from the source database and turns them into server documents, timeline shares and
 * FreshBooks daily time entries for migration. The first two methods open their own connection,
 * select the rows not marked deleted and map each row by column position, yielding results lazily.
 * The connection stays open until the caller finishes or disposes the enumeration.
 */
using System.Collections.Generic;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceServerDocument> EnumerateServerDocument(CancellationToken cancellationToken)
        {
            // Because this is an iterator, the cancellation check and the connection opening run
            // on the first MoveNext, not when the method is called.
            cancellationToken.ThrowIfCancellationRequested();
            using (var cn = OpenConnection(cancellationToken))
            using (var en = cn.Query("SELECT * FROM ServerDocument WHERE deleted = 0").GetEnumerator())
            {
                while (en.MoveNext())
                {
                    var values = en.Current;
                    // Column 0 holds the document as JSON. The LastChangeTime it carries is then
                    // overwritten with column 1, so the row value wins.
                    var doc = JsonConvert.DeserializeObject<SourceServerDocument>(values[0].As<string>(), SourceSerialization.JsonSerializerSettings);
                    doc.LastChangeTime = values[1].As<long>();
                    yield return doc;
                }
            }
        }

        public IEnumerable<SourceTimelineShare> EnumerateTimelineShare(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var cn = OpenConnection(cancellationToken))
            using (var en = cn.Query("SELECT * FROM TimelineShare WHERE deleted = 0").GetEnumerator())
            {
                while (en.MoveNext())
                {
                    var values = en.Current;
                    // The positions rely on the TimelineShare column order returned by SELECT *.
                    // The expiry and access count columns may be null.
                    yield return new SourceTimelineShare
                    {
                        StartTime = values[0].As<long>(),
                        EndTime = values[1].As<long>(),
                        LastChangeTime = values[2].As<long>(),
                        ExpiryTime = values[3].As<long?>(),
                        AccessCount = values[4].As<long?>(),
                    };
                }
            }
        }

        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> EnumerateFreshBooksDailyTimeEntryPerProjectDocument(CancellationToken cancellationToken)
        {
            // The row mapping is passed as a lambda. It reads the columns by position, with column
            // 5 giving the last change time.
            return SourceDatabase.Enumerate<SourceFreshBooksDailyTimeEntryPerProjectDocument>("FreshBooksDailyTimeEntryPerProjectDocument", cancellationToken, values => new SourceFreshBooksDailyTimeEntryPerProjectDocument
            {
                UserId = values[0].As<string>(),
                ProjectId = values[1].As<string>(),
                StartDateTime = values[2].As<string>(),
                EndDateTime = values[3].As<string>(),
                Description = values[4].As<string>(),
                LastChangeTime = values[5].As<long>(),
            });
        }
    }
}
