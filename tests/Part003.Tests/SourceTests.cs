/*
 * Checks what SourceDatabaseReader returns for each kind of source data. Reader rebuilds the
 * sample source for every call, applies the given SQL to change it and then opens it with a
 * password, so each assertion sees only its own edits.
 */
using System.IO;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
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
        // Deleting first gives each call a new file, instead of running the script over the
        // previous one.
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

        // Keeping only the Settings row removes every named setting document, so each loader
        // returns null instead of throwing.
        reader = Reader("DELETE FROM DatabaseSettings WHERE SettingName <> 'Settings'");
        Assert.Null(reader.LoadLastPomodoroTag(None));
        Assert.Null(reader.LoadLastActiveTag(None));
        Assert.Null(reader.GetPinnedTags(None));
    }

    [Fact]
    public void DailyEntries_TakeTheirJsonFromContent_AndTheirKeyFromSid()
    {
        // Single fails unless the sample holds exactly one daily entry.
        var document = Reader().GetFreshBooksDailyTimeEntryPerProjectDocuments(None).Single();

        Assert.Equal("2020-01-31", document.Index1);
        Assert.Equal("42", document.Index2);
        Assert.Equal("DailyTimeEntryPerProject", document.Key);
        Assert.Equal(1, document.DocumentId);
    }

    [Fact]
    public void Timesheets_SkipDeletedOnes_AndKeepOnlyMigratedTimelines()
    {
        var migrationInfo = new MigrationInfo();
        // Only timeline 1 has a new key, so the timesheet's timeline list keeps key-1 alone.
        migrationInfo.SourceTimelineIdAndTimelineKeyInfo[1] = "key-1";

        // Single holds because the deleted timesheet is skipped, leaving one.
        var timesheet = Reader().LoadTimesheets(migrationInfo, None).Single();

        Assert.Equal("Weekly", timesheet.Name);
        Assert.Equal(new[] { "key-1" }, timesheet.TimelineKeys);
        Assert.Equal(15, timesheet.RoundingPrecision);
    }
}
