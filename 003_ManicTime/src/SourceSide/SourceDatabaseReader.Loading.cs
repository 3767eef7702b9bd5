/*
 * Converts data read from the source database into the objects that the new store's migration
 * steps take. Each Load method on SourceDatabaseReader calls a matching Get or Read method on the
 * same reader. If that call returns null, the Load method also returns null; otherwise it copies
 * the fields into a new target object. Timesheets and recent searches also turn source timeline
 * ids into timeline keys through MigrationInfo, and they drop entries whose timeline was not
 * migrated. The small static readers below follow the same pattern for tag shortcuts, pinned tags,
 * recent searches and the accounting export settings, taking the reader as an argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.Database;
using Finkit.ManicTime.Shared.Storage;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Timesheets;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// One source setting: its name and its stored value.
    /// </summary>
    public class SourceSetting
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The source's data in the shapes of the new store, as the migration steps take it. Each
    /// reading returns null (or nothing) where the source has none.
    /// </summary>
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Folders of a SELECT * FROM Folders (id, name, color, key, timeline), read lazily on a
        /// connection of their own.
        /// </summary>
        private IEnumerable<SourceFolder> GetSourceFolders(string sql, CancellationToken cancellationToken)
        {
            // This is an iterator, so nothing here runs until the caller starts enumerating, not
            // even opening the connection. The profiler, connection and reader are disposed only
            // when enumeration finishes or the enumerator is disposed.
            using (var profiler = ExecutionProfiler.Start("Reading folders"))
            using (var connection = OpenConnection(cancellationToken))
            {
                // Cancellation is checked only here, before the query runs; the row loop itself
                // never checks the token.
                cancellationToken.ThrowIfCancellationRequested();

                using (var reader = connection.ExecuteReader(sql))
                {
                    while (reader.Read())
                    {
                        // Columns are read by position, so the query must return id, name, color
                        // and key as its first four columns, in the order the SourceFolder
                        // constructor takes them.
                        yield return new SourceFolder(reader.GetInt32(0), reader.GetString(1), reader.GetInt32(2), reader.GetString(3));
                    }
                }
            }
        }

        /// <summary>
        /// The renamed-folder settings: the rows of DatabaseSettings whose name holds
        /// "RenamedFolder" (among them the template entry), with their count as the last settings id.
        /// </summary>
        internal Tuple<int, SourceSetting[]> GetSettings(IMigrationTask task, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            // The pattern goes in as the @Pattern parameter. With % on both sides it matches any
            // setting name that contains RenamedFolder anywhere, and ORDER BY sorts the rows by
            // that name.
            using (var connection = OpenConnection(cancellationToken))
            using (var reader = connection.ExecuteReader(
                $"SELECT [{SourceLastDurationKeyValuePair.KeyColumnName}], [{SourceLastDurationKeyValuePair.ValueColumnName}] " +
                $"FROM [{SourceSettingDatabaseEntry.TableName}] " +
                $"WHERE [{SourceLastDurationKeyValuePair.KeyColumnName}] LIKE @Pattern ORDER BY [{SourceLastDurationKeyValuePair.KeyColumnName}]",
                new[] { new KeyValuePair<string, object>("Pattern", "%RenamedFolder%") }))
            {
                // ToArray reads every row before the reader and connection are disposed at the end
                // of the using block, so the array stays valid after they close. Both columns are
                // converted with ValueConversion.To<string>.
                var settings = reader.Select(row => new SourceSetting { Name = ValueConversion.To<string>(row[0]), Value = ValueConversion.To<string>(row[1]) }).ToArray();
                // Example: three matching rows give (3, [the three settings]), and no matches give
                // (0, an empty array).
                return Tuple.Create(settings.Length, settings);
            }
        }

        public LastActiveTagController LoadLastActiveTag(CancellationToken cancellationToken)
        {
            var source = GetLastActiveTagController(cancellationToken);
            // Null when the source has no controller state; otherwise the JSON fields in Values
            // are passed on exactly as they were stored.
            return source == null ? null : new LastActiveTagController { Values = source.Values };
        }

        public LastStopwatchTag LoadLastStopwatchTag(CancellationToken cancellationToken)
        {
            var source = GetLastStopwatchTag(cancellationToken);
            return source == null ? null : new LastStopwatchTag(source.Tags, source.Notes);
        }

        public LastTimerDurations LoadLastTimerDurations(CancellationToken cancellationToken)
        {
            var source = GetLastTimerDurations(cancellationToken);
            // A null DurationList stays null through ?., while an empty list gives an empty list.
            // Each pair keeps its key and its TimeSpan value.
            return source == null
                ? null
                : new LastTimerDurations(source.DurationList?.Select(d => new LastDurationKeyValuePair(d.Key, d.Value)).ToList());
        }

        public LastPomodoroTag LoadLastPomodoroTag(CancellationToken cancellationToken)
        {
            var source = GetLastPomodoroTag(cancellationToken);
            // The work and break tags are converted separately, so either one can be null while
            // the other is present.
            return source == null ? null : new LastPomodoroTag(ToTagNoteCombination(source.WorkTag), ToTagNoteCombination(source.BreakTag));
        }

        private static TagNoteCombination ToTagNoteCombination(SourceLastStopwatchTag tag)
        {
            return tag == null ? null : new TagNoteCombination(tag.Tags, tag.Notes);
        }

        /// <summary>
        /// The timesheets that are not deleted; selected timelines (source timeline ids) become the
        /// keys of their migrated timelines, and timelines not migrated are left out.
        /// </summary>
        public Timesheet[] LoadTimesheets(MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            // A missing DateRangeViewSave gives Today with From and To at 0. Missing column,
            // selection or rounding parts fall back to false, 0, null or the default. Each
            // selected timeline is a string id: one that does not parse as an int, or has no entry
            // in SourceTimelineIdAndTimelineKeyInfo, maps to null and the Where removes it.
            // Example: ["4", "x", "9"], where only timeline 4 was migrated, gives just 4's key.
            return ReadTimeSheets(cancellationToken)
                .Select(sheet => new Timesheet
                {
                    Name = sheet.Name,
                    NameTranslationKey = sheet.NameTranslationKey,
                    Filter = sheet.Filter,
                    UseTimeFormat = sheet.UseTimeFormat,
                    TotalBy = sheet.TotalByViewSave,
                    DateRangeType = (int)(sheet.DateRangeViewSave?.DateRangeType ?? SourceDateRangeType.Today),
                    DateRangeFrom = sheet.DateRangeViewSave?.From ?? 0,
                    DateRangeTo = sheet.DateRangeViewSave?.To ?? 0,
                    IncludeComments = sheet.ColumnsViewSave?.IncludeComments ?? false,
                    HideZeroResultColumns = sheet.ColumnsViewSave?.HideZeroResultColumns ?? false,
                    ColumnTypes = sheet.ColumnsViewSave?.ColumnTypes,
                    TimelineKeys = (sheet.TimelineSelectViewSave?.SelectedTimelines ?? new string[0])
                        .Select(id => int.TryParse(id, out var timelineId) && migrationInfo.SourceTimelineIdAndTimelineKeyInfo.TryGetValue(timelineId, out var timelineKey) ? timelineKey : null)
                        .Where(key => key != null)
                        .ToArray(),
                    EnableRounding = sheet.RoundViewSave?.EnableRounding ?? false,
                    RoundingPrecision = sheet.RoundViewSave?.RoundingPrecision ?? 0,
                    RoundingOption = sheet.RoundViewSave?.RoundingOption ?? default,
                    NeverRoundToZero = sheet.RoundViewSave?.NeverRoundToZero ?? false
                })
                .ToArray();
        }

        /// <summary>
        /// One statistics group per distinct statistics row of GetStatisticsGroups, named after its
        /// group, holding the group statistics (by group key) and the top statistics (by folder key)
        /// of the same statistics id.
        /// </summary>
        public StatisticsGroupDto[] LoadStatisticsGroups(CancellationToken cancellationToken)
        {
            // The lookups are filled before any group is built. Looking up an id that has no rows
            // gives an empty sequence, so a group without statistics gets an empty array and no
            // exception.
            var groupStatistics = GetGroupStatistics(cancellationToken).ToLookup(s => s.GroupStatisticsId);
            var topStatistics = GetTopStatistics(cancellationToken).ToLookup(s => s.TopStatisticsId);
            // GroupBy followed by First keeps only the first row for each StatisticsGroupId, so
            // repeated rows produce a single group, sorted by id. Its list puts the group
            // statistics first and the top statistics after them. Example: group 5 with two group
            // rows and one top row under id 5 gives three entries, the two group ones first.
            return GetStatisticsGroups(cancellationToken)
                .GroupBy(g => g.StatisticsGroupId)
                .Select(g => g.First())
                .OrderBy(g => g.StatisticsGroupId)
                .Select(g => new StatisticsGroupDto(
                    g.Name,
                    g.StatisticsGroupType,
                    g.DisplayOrder,
                    g.GraphType,
                    g.GroupBy,
                    groupStatistics[g.StatisticsGroupId]
                        .Select(s => StatisticsDto.CreateGroupStatisticsDto(s.StatisticsKey, g.Name, 0, null, null,
                            new[] { new StatisticsGroupKeyDto(s.GroupKey, 0) }, new string[0], s.Operator, true))
                        .Concat(topStatistics[g.StatisticsGroupId]
                            .Select(t => StatisticsDto.CreateTopStatisticsDto(t.StatisticsKey, 0, null, t.TopType, t.TopCount, 0, t.FolderKey)))
                        .ToArray()))
                .ToArray();
        }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.TagShortcuts
{
    using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;

    internal static class TagShortcutsDatabaseReader
    {
        public static TagShortcut[] Get(SourceDatabaseReader reader, CancellationToken cancellationToken)
        {
            // Copies each shortcut's key, tag groups and notes, keeping the order in which they
            // were read.
            return reader.ReadTagShortcuts(cancellationToken)
                .Select(s => new TagShortcut { Key = s.Key, TagGroups = s.TagGroups, Notes = s.Notes })
                .ToArray();
        }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.PinnedTags
{
    using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags;

    internal static class PinnedTagsDatabaseReader
    {
        public static PinnedTag[] Get(SourceDatabaseReader reader, CancellationToken cancellationToken)
        {
            // Because of ?., this returns null, not an empty array, when GetPinnedTags returns
            // null.
            return reader.GetPinnedTags(cancellationToken)?
                .Select(p => new PinnedTag { Tags = p.Tags, Notes = p.Notes })
                .ToArray();
        }
    }
}

// The shapes in which the readers above hand tag shortcuts and pins to the settings step.
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts
{
    public class TagShortcut
    {
        public string[] TagGroups { get; set; }

        public string Notes { get; set; }

        public char Key { get; set; }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags
{
    public class PinnedTag
    {
        public string[] Tags { get; set; }

        public string Notes { get; set; }
    }
}

/// <summary>
/// Recent searches in the new store's shape: each search's source timeline id becomes the key of its
/// migrated timeline; searches on timelines not migrated are left out. Null where the source has none.
/// </summary>
internal static class RecentSearchSourceReader
{
    public static RecentSearches Read(SourceDatabaseReader reader, MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        var source = reader.GetRecentSearches(cancellationToken);
        if (source == null)
        {
            return null;
        }

        // A null Searches list counts as empty. The ContainsKey filter runs before the indexer, so
        // the lookup in Select never fails. Example: searches on timelines 2 and 7, where only 2
        // was migrated, give one search carrying 2's key.
        return new RecentSearches
        {
            Searches = (source.Searches ?? Enumerable.Empty<SourceRecentSearch>())
                .Where(s => migrationInfo.SourceTimelineIdAndTimelineKeyInfo.ContainsKey(s.TimelineId))
                .Select(s => new RecentSearch { SearchText = s.SearchText, TimelineKey = migrationInfo.SourceTimelineIdAndTimelineKeyInfo[s.TimelineId] })
                .ToArray()
        };
    }
}

internal static class QuickBooksSettingsSourceReader
{
    public static QuickBooksSettings Read(SourceDatabaseReader reader, CancellationToken cancellationToken)
    {
        var source = reader.GetQuickBooksExportSettings(cancellationToken);
        if (source == null)
        {
            return null;
        }

        // Copies the fields one for one; the source and target properties have the same names and
        // meanings.
        return new QuickBooksSettings
        {
            JobItem = source.JobItem,
            JobText = source.JobText,
            EmployeeItem = source.EmployeeItem,
            EmployeeText = source.EmployeeText,
            ServiceItemItem = source.ServiceItemItem,
            ServiceItemText = source.ServiceItemText,
            IsItemUnderJob = source.IsItemUnderJob,
            PayrollItemItem = source.PayrollItemItem,
            PayrollItemText = source.PayrollItemText,
            NotesItem = source.NotesItem,
            NotesText = source.NotesText,
            BillableItem = source.BillableItem,
            Billable = source.Billable
        };
    }
}
