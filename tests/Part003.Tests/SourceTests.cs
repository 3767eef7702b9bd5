using System.IO;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using Microsoft.Data.Sqlite;
using Xunit;

/// <summary>
/// The source reader on the sample database, through the SQL Server Compact stand-in.
/// </summary>
public class SourceTests : ProgramTestBase
{
    private static readonly CancellationToken None = CancellationToken.None;

    private SourceDatabaseReader Reader(params string[] sql)
    {
        File.Delete(SourcePath);
        CreateSampleSource(SourcePath);
        using (var connection = new SqliteConnection("Data Source=" + SourcePath + ";Pooling=False"))
        {
            connection.Open();
            foreach (var text in sql)
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = text;
                    command.ExecuteNonQuery();
                }
        }

        return new SourceDatabaseReader(SourcePath, "secret");
    }

    [Fact]
    public void SettingDocuments_AreFoundByTheirName_AndMissingOnesAreNull()
    {
        var reader = Reader();
        Assert.Equal(new[] { "break" }, reader.LoadLastPomodoroTag(None).BreakTag.Tags);
        Assert.Equal("notes", reader.GetRecentSearches(None).Searches.First().SearchText);
        Assert.Equal("J1", reader.GetQuickBooksExportSettings(None).JobItem);

        reader = Reader("DELETE FROM DatabaseSettings WHERE SettingName <> 'Settings'");
        Assert.Null(reader.LoadLastPomodoroTag(None));
        Assert.Null(reader.LoadLastActiveTag(None));
        Assert.Null(reader.GetPinnedTags(None));
    }

    [Fact]
    public void DailyEntries_TakeTheirJsonFromContent_AndTheirKeyFromSid()
    {
        var document = Reader().GetFreshBooksDailyTimeEntryPerProjectDocuments(None).Single();

        Assert.Equal("2020-01-31", document.Index1);
        Assert.Equal("42", document.Index2);
        Assert.Equal("DailyTimeEntryPerProject", document.Key);
        Assert.Equal(1, document.DocumentId);
    }

    [Fact]
    public void Rows_AreReadByDeclaredColumnType()
    {
        var reader = Reader();

        var server = reader.GetServers(None).Single();
        Assert.Equal("http://127.0.0.1:8080", server.Url);
        var groups = reader.GetGroups(new[] { 1, 3 }, None).ToArray();
        Assert.Equal(new int?[] { 1, null }, groups.Select(g => g.FolderId));
        Assert.Equal(new[] { false, true }, groups.Select(g => g.DeleteWhenNotUsed));
        var activity = reader.GetActivities(1, None).First();
        Assert.Equal(System.TimeSpan.Zero, activity.StartTime.Offset);
        Assert.Equal(8, activity.StartTime.Hour);
        Assert.Equal("GoogleCalendarTimeline", reader.GetTimelines(None).Last().TypeName);
    }

    [Fact]
    public void GroupListKey_HoldsTheIdsOfItsGroups()
    {
        Assert.Equal(new[] { 1, 2 }, Reader().GetGroupLists(new[] { 1 }, None).Single().GroupIds);
    }

    [Fact]
    public void Timesheets_SkipDeletedOnes_AndKeepOnlyMigratedTimelines()
    {
        var migrationInfo = new MigrationInfo();
        migrationInfo.SourceTimelineIdToTargetTimelineMap[1] = new ViewTimeline { TimelineKey = "key-1" };

        var timesheet = Reader().LoadTimesheets(migrationInfo, None).Single();

        Assert.Equal("Weekly", timesheet.Name);
        Assert.Equal(new[] { "key-1" }, timesheet.TimelineKeys);
        Assert.Equal(15, timesheet.RoundingPrecision);
    }
}
