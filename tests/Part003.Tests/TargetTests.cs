/*
 * Tests a fresh SQLite store that the storage-configuration and database-initialization start-up
 * services build, then check document, change-log and view-timeline writes by reading the file
 * back with plain SQL. The constructor needs a fixed order: configuration first, then
 * initialization, and only then the document database and TargetCoreDatabase that write into the
 * prepared file. Writes in the change-log and view tests go through one transaction that is
 * committed before any query. This is because Query opens its own connection, which only sees
 * committed rows. Each test gets its own file, deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Shared.Storage;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timelines;
using Xunit;

/// <summary>
/// The new store, prepared by the storage and initialization start-up services on a fresh file
/// and read back with plain SQL.
/// </summary>
public class TargetTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so the GUID in the name gives each test a
    /// separate database file.
    /// </summary>
    private readonly string file = Path.Combine(Path.GetTempPath(), "target-" + Guid.NewGuid().ToString("N") + ".db");
    private readonly SqliteSqlDatabaseProvider sql = new SqliteSqlDatabaseProvider();
    private readonly SqlDocumentDatabase documents;
    private readonly TargetCoreDatabase core;

    public TargetTests()
    {
        var connectionString = new SqliteConnectionStringFactory().CreateConnectionString(file, "", true);
        // The settings carry the connection string under GlobalAppSettings.ClientId in an
        // in-memory source, so no settings file is read.
        var settings = new GlobalAppSettings(new MemorySettingsSource(new DynamicSettings().With(GlobalAppSettings.ClientId, connectionString)), null);
        var documentProvider = new SqliteDocumentDatabaseProvider();
        // StartAsync is blocked on with Wait because a constructor cannot await, and
        // initialization must not start before configuration has finished.
        new StorageConfigurationService(settings, sql, documentProvider).StartAsync(CancellationToken.None).Wait();
        new DatabaseInitializationService(sql).StartAsync(CancellationToken.None).Wait();
        documents = new SqlDocumentDatabase(documentProvider, new SqliteSequence());
        core = new TargetCoreDatabase(documents, new SqlTimelineDatabaseProvider());
    }

    /// <summary>
    /// Query turns pooling off, so no connection of its own keeps the file open when it is deleted
    /// here.
    /// </summary>
    public void Dispose() => File.Delete(file);

    /// <summary>
    /// Returns every row as an array of column values in select order; SQLite integers come back as
    /// long, which is why the asserts compare 2L, 4L and 7L.
    /// </summary>
    private List<object[]> Query(string sqlText)
    {
        using (var connection = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
        using (var command = connection.CreateCommand())
        {
            connection.Open();
            command.CommandText = sqlText;
            var rows = new List<object[]>();
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray());
            return rows;
        }
    }

    [Fact]
    public async Task Documents_AreUpsertedUnderTheirConfiguredKey()
    {
        var tagSources = new TagSourceInstanceDatabase(documents);
        // The first tag source gets id 1 and is stored under its lower-cased name.
        var first = await tagSources.SaveAsync(new TagSourceInstanceDocument { Name = "Jira" }, CancellationToken.None);
        // The name differs only in case, so it maps to the same key: the stored document is
        // replaced and the id is kept.
        var again = await tagSources.SaveAsync(new TagSourceInstanceDocument { Name = "JIRA", ServiceProviderId = "x" }, CancellationToken.None);
        var statistics = new StatisticsDatabase(documents);
        // Each new statistics group takes the next value of the StatisticsGroupId sequence, so the
        // two saves give ids 1 and 2.
        var groups = new[] { await statistics.SaveAsync(new StatisticsGroupDto("a", 0, 0, null, null, null), CancellationToken.None),
            await statistics.SaveAsync(new StatisticsGroupDto("b", 0, 0, null, null, null), CancellationToken.None) };
        var lastActiveTags = new LastActiveTagDatabase(documents);
        // The second update overwrites the first, so only the document holding t2 remains.
        await lastActiveTags.UpdateLastStopwatchTagAsync(new LastStopwatchTag(new[] { "t1" }, null), CancellationToken.None);
        await lastActiveTags.UpdateLastStopwatchTagAsync(new LastStopwatchTag(new[] { "t2" }, null), CancellationToken.None);

        // a key stored already (names compare lower-case) replaces that document and keeps its id
        Assert.Equal(1, first.TagSourceInstanceId);
        Assert.Equal(first.TagSourceInstanceId, again.TagSourceInstanceId);
        var tagRows = Query("SELECT id, key, json FROM documents WHERE type = 'TagSourceInstanceDocument'");
        Assert.Equal("jira", Assert.Single(tagRows)[1]);
        Assert.Contains("\"ServiceProviderId\":\"x\"", (string)tagRows[0][2]);
        // a new statistics group gets the next id, and its key is the hash of that id
        Assert.Equal(new[] { 1, 2 }, groups.Select(g => g.StatisticsGroupId));
        // The key of group 2 is the MD5 hash of the text "2", as produced by GetMd5Hash.
        Assert.Equal("2".GetMd5Hash(), Query("SELECT key FROM documents WHERE type = 'StatisticsGroupId' AND id = 2")[0][0]);
        // The sequence row keeps the last id handed out, which is 2 after two saves.
        Assert.Equal(2L, Query("SELECT value FROM last_sequence WHERE name = 'StatisticsGroupId'")[0][0]);
        // a type with no key has one document
        Assert.Contains("t2", (string)Assert.Single(Query("SELECT json FROM documents WHERE type = 'LastStopwatchTag'"))[0]);
    }

    [Fact]
    public async Task ChangeLog_TablesAreMadeOnFirstUse_AndSequencesAreSet()
    {
        // Every write shares one transaction. The raw-SQL checks come after Commit because Query's
        // separate connection cannot see uncommitted rows.
        using (var transaction = await sql.GetSqlDatabase().BeginTransactionAsync(CancellationToken.None))
        {
            // The timeline key created here is also part of the table names content_<key> and
            // changes_<key> read later.
            var timeline = await new TimelineService(documents).CreateTimelineAsync(transaction, "ApplicationTimeline", CancellationToken.None);
            var changeLog = await core.GetChangeLogAsync(transaction, timeline.TimelineKey, CancellationToken.None);
            changeLog.LastChangeId = 7;
            Assert.Equal(7, (await core.UpdateChangeLogAsync(transaction, changeLog, CancellationToken.None)).LastChangeId);
            // One content row with id 1 holding a single byte. The change row below points to it
            // with change sequence 7.
            await core.CreateContentRowAsync(transaction, timeline.TimelineKey, 1, new byte[] { 42 }, CancellationToken.None);
            await core.CreateChangeRowAsync(transaction, timeline.TimelineKey, 7, 1, CancellationToken.None);
            // Setting the same sequence twice leaves one row with the later value, 4, so this is
            // an upsert and not a second insert.
            await core.SetSequenceAsync(transaction, "changes", 3, CancellationToken.None);
            await core.SetSequenceAsync(transaction, "changes", 4, CancellationToken.None);
            // An unknown timeline key yields null instead of creating a change log.
            Assert.Null(await core.GetChangeLogAsync(transaction, "missing", CancellationToken.None));
            transaction.Commit();

            // The change log got id 1, written back onto the same object that was passed in.
            Assert.Equal(1, changeLog.Id);
            Assert.Contains("\"LastChangeId\":7", (string)Assert.Single(Query("SELECT json FROM documents WHERE type = 'ChangeLog'"))[0]);
            // The table name is quoted because it is built from the timeline key.
            Assert.Equal(new byte[] { 42 }, Query($"SELECT content FROM \"content_{timeline.TimelineKey}\" WHERE content_id = 1")[0][0]);
            Assert.Equal(new object[] { 7L, 1L }, Query($"SELECT change_sequence, content_id FROM \"changes_{timeline.TimelineKey}\"")[0]);
            Assert.Equal(4L, Assert.Single(Query("SELECT value FROM last_sequence WHERE name = 'changes'"))[0]);
        }
    }

    [Fact]
    public async Task ViewTimeline_IsMappedFromTheSourceTimeline_AndSkippedWhereItsHelperSaysSo()
    {
        var migrationInfo = new MigrationInfo();
        using (var transaction = await sql.GetSqlDatabase().BeginTransactionAsync(CancellationToken.None))
        {
            // Timeline 5 is mapped field by field. Its id, schema, base schema, display name,
            // order, address and interval are compared in that order below.
            var view = await core.CreateViewTimelineAsync(transaction,
                new SourceTimeline(5, "ApplicationTimeline", "Apps", 2, "Base", "", "here", 60, null), "key5", migrationInfo, CancellationToken.None);
            // This ServerTimeline source is skipped: the call returns null and stores no document,
            // so only id 5 appears in documents.
            var server = await core.CreateViewTimelineAsync(transaction,
                new SourceTimeline(6, "ServerTimeline", "Remote", 3, "Base", "src", "99,k,x", 60, null), "key6", migrationInfo, CancellationToken.None);
            transaction.Commit();

            Assert.Equal(new object[] { 5, "key5", "ApplicationTimeline", "Base", "Apps", 2, null, "here", 60 },
                new object[] { view.TimelineId, view.TimelineKey, view.SchemaName, view.BaseSchemaName, view.DisplayName, view.DisplayOrder, view.SourceType, view.SourceAddress, view.UpdateInterval });
            Assert.Null(server);
            Assert.Equal(5L, Assert.Single(Query("SELECT id FROM documents WHERE type = 'ViewTimeline'"))[0]);
        }
    }
}
