/*
 * Runs the migrator end to end on a sample source database built from SQL, then reads the
 * resulting store directly with SQLite to check what each step wrote. Query opens the store
 * read-only per call with pooling off, so no handle outlives the call. Changes pulls one
 * timeline's change log out of its per-timeline content table in log order. ExecuteOnSource edits
 * the source before a run to remove or break parts of it. The last test calls the activity step by
 * reflection on an uninitialized service, checking its deduplication rules apart from the rest of
 * the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using ManicTime.Client.Win.Migrator;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Microsoft.Data.Sqlite;
using Shared.Storage.Timelines.ChangeLogs;
using Xunit;

/// <summary>
/// The migration's own flow: `migrate` through the program's start on the sample source, read back
/// from the new store, and the rules its activity step rests on.
/// </summary>
public class MigrationTests : ProgramTestBase
{
    /// <summary>
    /// Path of the store the program writes into the test's working folder; every query below reads
    /// this file.
    /// </summary>
    private string Store => Path.Combine(Folder, "Password");

    /// <summary>
    /// Returns each row as an array of raw column values; SQLite integers come back as long, which
    /// is why counts below are compared with 8L.
    /// </summary>
    private List<object[]> Query(string sql)
    {
        using (var connection = new SqliteConnection("Data Source=" + Store + ";Mode=ReadOnly;Pooling=False"))
        using (var command = connection.CreateCommand())
        {
            connection.Open();
            command.CommandText = sql;
            var rows = new List<object[]>();
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray());
            return rows;
        }
    }

    /// <summary>Each change of the timeline's change log: its entity id, type and name, and the folder or group it points at.</summary>
    private string[] Changes(string schemaName)
    {
        // Finds the timeline document by the SchemaName inside its JSON; its key names the
        // content_ and changes_ tables that hold that timeline's log.
        var key = (string)Query($"SELECT key FROM documents WHERE type = 'Timeline' AND json_extract(json, '$.SchemaName') = '{schemaName}'")[0][0];
        // Each content row holds a JSON array of changes, which json_each expands; ordering by
        // content id and then array index gives log order. A line reads "id type name", plus " in
        // " and the FolderId, or else the GroupId, when one is set, so a group in folder 1 gives
        // "3 Group Text editor in 1" and a folder gets no suffix.
        return Query("SELECT json_extract(j.value, '$.EntityId') || ' ' || json_extract(j.value, '$.EntityType') || ' ' || json_extract(j.value, '$.Values.Name')" +
                " || ifnull(' in ' || ifnull(json_extract(j.value, '$.Values.FolderId'), json_extract(j.value, '$.Values.GroupId')), '')" +
                $" FROM \"content_{key}\" c, json_each(CAST(c.content AS TEXT)) j ORDER BY c.content_id, j.key")
            .Select(r => (string)r[0]).ToArray();
    }

    /// <summary>
    /// Distinct types in sorted order, so an assertion shows at once which steps wrote anything.
    /// </summary>
    private string[] DocumentTypes() => Query("SELECT DISTINCT type FROM documents ORDER BY type").Select(r => (string)r[0]).ToArray();

    /// <summary>
    /// Runs one statement batch against the source before migrating, to delete or drop the parts a
    /// test wants absent.
    /// </summary>
    private void ExecuteOnSource(string sql)
    {
        using (var connection = new SqliteConnection("Data Source=" + SourcePath + ";Pooling=False"))
        using (var command = connection.CreateCommand())
        {
            connection.Open();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }
    }

    [Fact]
    public void Migrate_CarriesEveryStepIntoTheNewStore_AndCompletes()
    {
        CreateSampleSource(SourcePath);
        // Bytes taken before the run, to prove that the copy is exact.
        var sourceBytes = File.ReadAllBytes(SourcePath);

        // Another reader holds the source open: the copy only reads it.
        using (File.OpenRead(SourcePath))
            Assert.Equal(0, Run("migrate"));

        // The configuration step checked the source and copied it with its progress share.
        var output = Output.ToString();
        Assert.Contains("<SourceDatabaseCheckedMessage>", output);
        // Matched as a whole line, so a 2 inside other text does not count.
        Assert.Contains(Environment.NewLine + "2" + Environment.NewLine, output);
        // The copy sits beside the executable, not in the working folder, named after the source
        // plus the target suffix; the base class deletes it after each test.
        Assert.Equal(sourceBytes, File.ReadAllBytes(Path.Combine(ExeFolder, SourceFileName + "<TargetFileSuffix>")));
        // Completed is process-wide and reset to false by the base constructor, so true here comes
        // from this run.
        Assert.True(MigrationResult.Completed);
        Assert.Contains("5f0c6a52-3c1e-4f57-9a43-2b1d0c7e9a10", (string)Query("SELECT json FROM documents WHERE type = 'Environment'")[0][0]);
        // Each type is written by one migrated part, so a step that writes nothing, or an extra
        // type, changes this list.
        Assert.Equal(new[]
        {
            "ChangeLog", "Environment", "LastActiveTagController", "LastPomodoroTag", "LastStopwatchTag", "LastTimerDurations",
            "QuickBooksSettings", "RecentSearches", "Setting", "StatisticsGroupId", "TagCombinationListDto", "TagSourceInstanceDocument",
            "Timeline", "Timesheet", "ViewTimeline"
        }, DocumentTypes());
        // Application timeline first; the calendar's key comes from its plug-in helper.
        Assert.Equal(new object[] { "ApplicationTimeline", "ComputerUsageTimeline", "GoogleCalendarTimeline", "DocumentTimeline" },
            Query("SELECT json_extract(json, '$.SchemaName') FROM documents WHERE type = 'Timeline' ORDER BY id").Select(r => r[0]));
        // The view timeline with id 3 points at the calendar by its user name as key, and its
        // properties JSON keeps the name, user name and color id.
        Assert.Equal(new object[] { "calendar-work", "{\"Name\":\"Work\",\"Username\":\"calendar-work\",\"ColorId\":3}" },
            Query("SELECT json_extract(json, '$.TimelineKey'), json_extract(json, '$.Properties') FROM documents WHERE type = 'ViewTimeline' AND id = 3")[0]);
        // Id 1 is the application timeline, per the order asserted above.
        var key = (string)Query("SELECT key FROM documents WHERE type = 'Timeline' AND id = 1")[0][0];
        // The timeline's folders first, then each activity after its group (the group without a folder goes alone).
        Assert.Equal(new[] { "1 Folder Editors", "2 Folder Browsers", "3 Group Text editor in 1", "4 Activity notes.txt in 3", "5 Group Web browser in 2",
            "6 Activity example.org in 5", "7 Group Terminal", "8 Activity shell in 7" }, Changes("ApplicationTimeline"));
        // Content row 4 holds the notes.txt activity change, so its stored JSON carries the title.
        Assert.Contains("\"Title\":\"notes.txt\"", (string)Query($"SELECT CAST(content AS TEXT) FROM \"content_{key}\" WHERE content_id = 4")[0][0]);
        // Eight rows in the changes table, a last change id of 8 and three indexed activity keys
        // must all agree with the eight changes listed above.
        Assert.Equal(8L, Query($"SELECT COUNT(*) FROM \"changes_{key}\"")[0][0]);
        Assert.Equal(8L, Query($"SELECT json_extract(json, '$.LastChangeId') FROM documents WHERE type = 'ChangeLog' AND key = '{key}'")[0][0]);
        Assert.Equal(3L, Query($"SELECT COUNT(*) FROM entity_key_index WHERE entity_type = 'Activity' AND entity_key = '{key}'")[0][0]);
        // The server with no URL is skipped.
        Assert.Equal("http://127.0.0.1:8080", Query("SELECT json_extract(json, '$.Value.Url') FROM documents WHERE type = 'Setting' AND key LIKE 'Server/%'").Single()[0]);
    }

    [Fact]
    public void Migrate_WritesEachFolderOnce_KeepsTheCarriedServersTagSource_AndCarriesCachedDurations()
    {
        CreateSampleSource(SourcePath);
        // Written relative to the working folder, just like the option value, so the program finds
        // it from the current directory.
        File.WriteAllText("password.txt", "secret");

        Assert.Equal(0, Run("migrate", "--databasePasswordFile", "password.txt"));

        // A password was given: no empty-password warning; the source is still removed (no file-name setting).
        Assert.DoesNotContain("Warning!", Output.ToString());
        Assert.False(File.Exists(SourcePath));

        // The built-in folders are written once, and the groups point at them.
        Assert.Equal(new[] { "1 Folder Web sites", "2 Folder Files", "3 Group example.com in 1", "4 Activity example.com in 3",
            "5 Group report.md in 2", "6 Activity report.md in 5" }, Changes("DocumentTimeline"));
        // The URL-less server comes first but is not carried, so the carried one is primary and keeps its tag source.
        Assert.Equal(new object[] { "Clients", "Server projects" },
            Query("SELECT json_extract(json, '$.Name') FROM documents WHERE type = 'TagSourceInstanceDocument' ORDER BY key").Select(r => r[0]));
        // Durations come from the cached document; an entry without one has 0.
        Assert.Equal("{\"TagSourceInstanceId\":2,\"TagCombinations\":[{\"Tags\":[\"Acme\",\"support\"],\"DurationInSeconds\":5400},{\"Tags\":[\"Acme\"],\"DurationInSeconds\":0}],\"UnknownDuration\":600}",
            Query("SELECT json FROM documents WHERE type = 'TagCombinationListDto'").Single()[0]);
    }

    [Fact]
    public void Migrate_SourceWithoutTheOptionalParts_StillCompletes()
    {
        CreateSampleSource(SourcePath);
        // Empties every optional table and keeps only timeline 1, so each optional step meets an
        // empty input.
        ExecuteOnSource("DELETE FROM DatabaseSettings; DELETE FROM Servers; DELETE FROM TagSourceInstances; DELETE FROM TagSourceInstanceCaches;" +
            " DELETE FROM TimeSheets; DELETE FROM TagShortcuts; DELETE FROM Statistics; DELETE FROM documentcontent; DELETE FROM Timelines WHERE TimelineId > 1;");

        Assert.Equal(0, Run("migrate"));

        Assert.True(MigrationResult.Completed);
        // Only the change log, its single timeline and that timeline's view remain as document
        // types.
        Assert.Equal(new[] { "ChangeLog", "Timeline", "ViewTimeline" }, DocumentTypes());
    }

    [Fact]
    public void Migrate_StepThatThrows_LeavesTheMigrationIncomplete_AndTheNewStoreOutOfPlace()
    {
        CreateSampleSource(SourcePath);
        // Dropping this table makes the timesheet step throw partway through the run.
        ExecuteOnSource("DROP TABLE TimeSheets");

        // Exit code 1 shows the failure stops the run instead of being skipped the way an empty
        // optional part is.
        Assert.Equal(1, Run("migrate"));

        Assert.False(MigrationResult.Completed);
        // The new store is not left at its final path, and the source file is left in place.
        Assert.False(File.Exists(Store));
        Assert.True(File.Exists(SourcePath));
        // The printed error names the dropped table.
        Assert.Contains("TimeSheets", Output.ToString());
    }

    [Fact]
    public void Activities_ShareDeduplicatedGroupsAndLists_AndThoseWithUnresolvedGroupsAreSkipped()
    {
        CreateSampleSource(SourcePath);
        // The startup service type is found by name in the program's assembly and created without
        // running its constructor; only the reader field the step needs is set.
        var type = typeof(ApplicationController).Assembly.GetType("MigrationStartupService");
        var service = FormatterServices.GetUninitializedObject(type);
        type.GetField("sourceDatabaseReader", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, new SourceDatabaseReader(SourcePath, null));
        // A fixed time keeps the activities independent of the clock; each one lasts one minute.
        var time = new DateTimeOffset(2020, 1, 31, 8, 0, 0, TimeSpan.Zero);
        SourceActivity Activity(int id, int? groupId, int? groupListId) => new SourceActivity(id, "a" + id, groupId, groupListId, time, time.AddMinutes(1), null);
        // Activities 1 and 2 use groups 1 and 4, activities 3 and 4 use group lists 1 and 2, and
        // activities 5 and 6 point at group 99 and list 77, which resolve to nothing and are
        // skipped.
        var activities = new[] { Activity(1, 1, null), Activity(2, 4, null), Activity(3, null, 1), Activity(4, null, 2), Activity(5, 99, null), Activity(6, null, 77) };

        // The empty maps and nulls give the step no earlier state, so every id it assigns starts
        // at 1.
        var changes = (Change[])type.GetMethod("CollectActivityChanges", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[]
        {
            "key", ChangeLogSchemas.Application, activities, new Dictionary<int, int>(), new Dictionary<int, int>(), new Dictionary<int, int>(),
            new Dictionary<int, string>(), new Dictionary<string, int>(), new Dictionary<string, int>(), new Dictionary<int, int>(), null, 0, CancellationToken.None
        });

        // Group 4 repeats group 1 and list 2 maps onto list 1's new groups: neither is emitted again.
        Assert.Equal(new[] { "Folder", "Group", "Activity", "Activity", "Folder", "Group", "GroupList", "Activity", "Activity" }, changes.Select(c => c.EntityType));
        var activityChanges = changes.Where(c => c.EntityType == EntityTypes.Activity).ToArray();
        Assert.Equal(new[] { "a1", "a2", "a3", "a4" }, activityChanges.Select(c => c.Values["Name"]));
        Assert.Equal(activityChanges[0].Values["GroupId"], activityChanges[1].Values["GroupId"]);
        Assert.Equal(activityChanges[2].Values["GroupListId"], activityChanges[3].Values["GroupListId"]);
        // Both ids and random sequences run 1 to 9 with no gaps, so skipped activities use up no
        // id.
        Assert.Equal(Enumerable.Range(1, 9), changes.Select(c => c.EntityId));
        Assert.Equal(Enumerable.Range(1, 9), changes.Select(c => c.RandomSequence.Value));
    }
}
