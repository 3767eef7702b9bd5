/*
 * Reads a SQL Server Compact source database for migration, turning its rows or stored JSON
 * settings into Source* objects. Each public method opens its own connection from the connection
 * string built in the constructor, checks the cancellation token once, runs one query and disposes
 * the connection. No open state is shared between calls, so they can be made in any order.
 * Row-returning methods are iterators that yield one object per row, and settings methods read one
 * named SettingValue from DatabaseSettings and deserialize it with the shared JSON serializer
 * settings.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Threading;
using Finkit.ManicTime.Shared.Database;
using Finkit.ManicTime.Shared.Storage;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Built once in the constructor and reused by every OpenConnection call, so the path and
        /// password cannot change for the life of the reader.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// A null, empty or whitespace-only password leaves the Password part out entirely instead
        /// of writing an empty quoted value.
        /// </summary>
        public SourceDatabaseReader(string databasePath, string databasePassword)
        {
            // Single quotes in the password are doubled so the value stays inside its quotes.
            // Example: path x.sdf and password a'b give "Data Source=x.sdf;Password='a''b'", while
            // an empty password gives "Data Source=x.sdf;".
            connectionString = "Data Source=" + databasePath + ";" +
                (string.IsNullOrWhiteSpace(databasePassword)
                    ? string.Empty
                    : "Password='" + databasePassword.Replace("'", "''") + "'");
        }

        /// <summary>
        /// Returns null when the query yields a null scalar, so callers must handle a database that
        /// has no 'Settings' row.
        /// </summary>
        public SourceDatabaseSettings GetDatabaseSettings(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading database settings"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                // The token is checked only after the connection is open and before the query; it
                // is not checked again during the read.
                cancellationToken.ThrowIfCancellationRequested();

                var command = "SELECT SettingValue FROM DatabaseSettings WHERE SettingName = 'Settings'";
                var jsonSettings = connection.ExecuteScalar<string>(command);

                // Deserialization uses JsonSerializerSettingsFactory.Instance, the same settings
                // the other settings readers use, so the stored JSON is read the same way in each
                // of them.
                return jsonSettings != null ?
                    JsonConvert.DeserializeObject<SourceDatabaseSettings>(jsonSettings, JsonSerializerSettingsFactory.Instance) :
                    null;
            }
        }

        /// <summary>
        /// Because of yield return, nothing here runs until enumeration starts. The profiler,
        /// connection and reader then stay open until the caller finishes or disposes the
        /// enumerator.
        /// </summary>
        public IEnumerable<SourceTimeline> GetTimelines(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading timelines"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Read timelines.
                using (var reader = connection.ExecuteReader("SELECT * FROM Timelines ORDER BY TimelineId"))
                {
                    while (reader.Read())
                    {
                        // Each row is mapped by SourceTimeline.Read while the reader sits on that
                        // row. Rows come out in ascending TimelineId order.
                        yield return SourceTimeline.Read(reader);
                    }
                }
            }
        }

        /// <summary>
        /// The timeline id is an int, so it is written into the SQL text as a plain number. The
        /// rows are read by GetSourceFolders, which also receives the token.
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(int timelineId, CancellationToken cancellationToken)
        {
            return GetSourceFolders(
                $"SELECT * FROM Folders WHERE TimelineId = {timelineId} ORDER BY FolderId",
                cancellationToken);
        }

        /// <summary>
        /// Selects folders whose FolderId is in the given array, ordered by FolderId. The array is
        /// turned into the IN list by Format().
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(int[] folderIds, CancellationToken cancellationToken)
        {
            return GetSourceFolders(
                $"SELECT * FROM Folders WHERE FolderId IN ({folderIds.Format()}) ORDER BY FolderId",
                cancellationToken);
        }

        /// <summary>
        /// Selects folders by FolderKey instead of id, but the result is still ordered by FolderId,
        /// not by the order of the keys passed in.
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(string[] folderKeys, CancellationToken cancellationToken)
        {
            return GetSourceFolders(
                $"SELECT * FROM Folders WHERE FolderKey IN ({folderKeys.Format()}) ORDER BY FolderId",
                cancellationToken);
        }

        /// <summary>
        /// An iterator, so the profiler and connection start only when the caller begins
        /// enumerating. Groups come out in ascending GroupId order whatever order the ids were
        /// given in.
        /// </summary>
        public IEnumerable<SourceGroup> GetGroups(int[] groupIds, CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading groups"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The IN list is produced by Format() on the id array, and each matching row is
                // mapped by SourceGroup.Read.
                using (var reader = connection.ExecuteReader($"SELECT * FROM Groups WHERE GroupId IN ({groupIds.Format()}) ORDER BY GroupId"))
                {
                    while (reader.Read())
                        yield return SourceGroup.Read(reader);
                }
            }
        }

        /// <summary>
        /// Same as the id overload but matches on GroupKey. It still orders by GroupId, so the
        /// output order does not follow the key array.
        /// </summary>
        public IEnumerable<SourceGroup> GetGroups(string[] groupKeys, CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading groups"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (var reader = connection.ExecuteReader($"SELECT * FROM Groups WHERE GroupKey IN ({groupKeys.Format()}) ORDER BY GroupId"))
                {
                    while (reader.Read())
                        yield return SourceGroup.Read(reader);
                }
            }
        }

        /// <summary>
        /// An iterator that yields group lists whose GroupListId is in the array, in ascending
        /// GroupListId order.
        /// </summary>
        public IEnumerable<SourceGroupList> GetGroupLists(int[] groupListIds, CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading group lists"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (var reader = connection.ExecuteReader($"SELECT * FROM GroupLists WHERE GroupListId IN ({groupListIds.Format()}) ORDER BY GroupListId"))
                {
                    while (reader.Read())
                    {
                        yield return SourceGroupList.Read(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Runs immediately, unlike the iterators. It counts Activities rows without the Groups
        /// join that GetActivities uses, so it also counts activities whose GroupId matches no
        /// group row.
        /// </summary>
        public int CountActivities(int timelineId, CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Counting activities"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                var command = $"SELECT COUNT(*) FROM Activities WHERE TimelineId = {timelineId}";
                return connection.ExecuteScalar<int>(command);
            }
        }

        /// <summary>
        /// The connection stays open for as long as the caller enumerates, so a long migration loop
        /// over activities holds it open the whole time.
        /// </summary>
        public IEnumerable<SourceActivity> GetActivities(int timelineId, CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading activities"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The inner join replaces each activity's GroupId with the group's GroupKey.
                // Activities with no matching group are not returned, and the column order here is
                // what SourceActivity.Read receives.
                var command = $@"
SELECT Activities.ActivityId, Activities.ActivityKey, Activities.TimelineId, Activities.StartDate, Activities.EndDate,
    Groups.GroupKey, Activities.GroupDurations, Activities.DatabaseProperties, Activities.Flags
FROM Activities
JOIN Groups ON Groups.GroupId = Activities.GroupId
WHERE Activities.TimelineId = {timelineId}
ORDER BY Activities.ActivityId";

                using (var activities = connection.ExecuteReader(command))
                {
                    while (activities.Read())
                    {
                        // Rows arrive in ascending ActivityId order for the one timeline.
                        yield return SourceActivity.Read(activities);
                    }
                }
            }
        }

        /// <summary>
        /// Only opens and disposes a connection. It returns normally when OpenConnection succeeds
        /// and the token is not cancelled, so any failure to open, such as a wrong password,
        /// reaches the caller as an exception.
        /// </summary>
        public void AssertPassword(CancellationToken cancellationToken)
        {
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// An iterator over per-group statistics rows that belong to no timeline, in StartDate
        /// order.
        /// </summary>
        public IEnumerable<SourceDbGroupStatistics> GetGroupStatistics(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading group statistics"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // TimelineId IS NULL keeps only rows with no timeline. The join swaps GroupId for
                // GroupKey and drops rows whose group is missing.
                var command = $@"
SELECT Statistics.StatisticsId, Statistics.StartDate, Statistics.EndDate, Statistics.StatisticsKey,
    Groups.GroupKey, Statistics.GroupDuration
FROM Statistics
JOIN Groups ON Groups.GroupId = Statistics.GroupId
WHERE Statistics.TimelineId IS NULL
ORDER BY Statistics.StartDate";

                using (var statistics = connection.ExecuteReader(command))
                {
                    while (statistics.Read())
                    {
                        yield return SourceDbGroupStatistics.Read(statistics);
                    }
                }
            }
        }

        /// <summary>
        /// Like GetGroupStatistics, but joins Folders and yields the folder key and FolderDuration
        /// for each statistics row with no timeline.
        /// </summary>
        public IEnumerable<SourceDbTopStatistics> GetTopStatistics(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading top statistics"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Inner join on Folders, so rows with a null or unmatched FolderId are left out.
                // Ordering is by StartDate, not StatisticsKey.
                var command = $@"
SELECT Statistics.StatisticsId, Statistics.StartDate, Statistics.EndDate, Statistics.StatisticsKey,
    Folders.FolderKey, Statistics.FolderDuration
FROM Statistics
JOIN Folders ON Folders.FolderId = Statistics.FolderId
WHERE Statistics.TimelineId IS NULL
ORDER BY Statistics.StartDate";

                using (var statistics = connection.ExecuteReader(command))
                {
                    while (statistics.Read())
                    {
                        yield return SourceDbTopStatistics.Read(statistics);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the two readers above, this has no TimelineId filter, so it yields group
        /// durations for every statistics row with a matching group.
        /// </summary>
        public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroup(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading group statistics groups"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Ordering by StatisticsKey keeps all rows with the same key next to each other in
                // the output.
                var command = $@"
SELECT StatisticsKey, Groups.GroupKey, Statistics.GroupDuration FROM Statistics
    JOIN Groups ON Groups.GroupId = Statistics.GroupId
    ORDER BY StatisticsKey";

                using (var statistics = connection.ExecuteReader(command))
                {
                    while (statistics.Read())
                    {
                        yield return SourceDbGroupStatisticsGroup.Read(statistics);
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the key and date range of every statistics row, with no join and no timeline
        /// filter, ordered by StatisticsKey.
        /// </summary>
        public IEnumerable<SourceDbStatistics> GetStatistics(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading statistics"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                var command = $@"SELECT StatisticsKey, StartDate, EndDate FROM Statistics ORDER BY StatisticsKey";

                using (var statistics = connection.ExecuteReader(command))
                {
                    while (statistics.Read())
                    {
                        yield return SourceDbStatistics.Read(statistics);
                    }
                }
            }
        }

        /// <summary>
        /// Yields group details for statistics rows whose range has positive length.
        /// </summary>
        public IEnumerable<SourceDbStatisticsGroup> GetStatisticsGroups(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading statistics groups"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // EndDate > StartDate drops rows where the two dates are equal or reversed. The
                // query has no ORDER BY, so the row order is not fixed by the SQL.
                var command = $@"
SELECT Statistics.StatisticsId, Statistics.StatisticsKey, Groups.GroupKey, Groups.GroupId, Groups.Name FROM Statistics
    JOIN Groups ON Groups.GroupId = Statistics.GroupId
    WHERE EndDate > StartDate";

                using (var statistics = connection.ExecuteReader(command))
                {
                    while (statistics.Read())
                    {
                        yield return SourceDbStatisticsGroup.Read(statistics);
                    }
                }
            }
        }

        /// <summary>
        /// Yields every row of TimeSheets in TimeSheetId order, each mapped by
        /// SourceTimeSheet.Read.
        /// </summary>
        public IEnumerable<SourceTimeSheet> GetTimesheets(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading timesheets"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                var command = $@"SELECT * FROM TimeSheets ORDER BY TimeSheetId";

                using (var timeSheets = connection.ExecuteReader(command))
                {
                    while (timeSheets.Read())
                    {
                        yield return SourceTimeSheet.Read(timeSheets);
                    }
                }
            }
        }

        public IEnumerable<SourceTagShortcut> GetTagShortcuts(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading tag shortcuts"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // No ORDER BY, so the order of the shortcuts is whatever the database returns.
                var command = $@"SELECT * FROM TagShortcuts";

                using (var tagShortcuts = connection.ExecuteReader(command))
                {
                    while (tagShortcuts.Read())
                    {
                        yield return SourceTagShortcut.Read(tagShortcuts);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other settings readers, the stored document is not returned as is: Migrate()
        /// converts it into an array of pinned tags. Returns null when no value is stored.
        /// </summary>
        public SourcePinnedTag[] GetPinnedTags(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading pinned tags"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                // The setting name is a compile-time constant placed into the query text, and each
                // settings reader below uses its own name the same way.
                const string settingName = "PinnedActivityTags";

                cancellationToken.ThrowIfCancellationRequested();

                var command = $"SELECT SettingValue FROM DatabaseSettings WHERE SettingName = '{settingName}'";
                var jsonSettings = connection.ExecuteScalar<string>(command);

                // Migrate() is called on the result of DeserializeObject, so the array comes from
                // the document type's own conversion.
                return jsonSettings != null ?
                    JsonConvert.DeserializeObject<SourcePinnedTagsDocument>(jsonSettings, JsonSerializerSettingsFactory.Instance).Migrate() :
                    null;
            }
        }

        /// <summary>
        /// Reads the LastActiveTagController setting and returns it deserialized, or null when the
        /// scalar is null.
        /// </summary>
        public SourceLastActiveTagController GetLastActiveTagController(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading LastActiveTagController key value pair"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                const string settingName = "LastActiveTagController";

                cancellationToken.ThrowIfCancellationRequested();

                var command = $"SELECT SettingValue FROM DatabaseSettings WHERE SettingName = '{settingName}'";
                var jsonSettings = connection.ExecuteScalar<string>(command);

                return jsonSettings != null ?
                    JsonConvert.DeserializeObject<SourceLastActiveTagController>(jsonSettings, JsonSerializerSettingsFactory.Instance) : null;
            }
        }

        /// <summary>
        /// Reads the StopwatchLastActiveTag setting. The result is null when the scalar is null.
        /// </summary>
        public SourceLastStopwatchTag GetLastStopwatchTag(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading stopwatch tag"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                const string settingName = "StopwatchLastActiveTag";

                cancellationToken.ThrowIfCancellationRequested();

                var command = $"SELECT SettingValue FROM DatabaseSettings WHERE SettingName = '{settingName}'";
                var jsonSettings = connection.ExecuteScalar<string>(command);

                return jsonSettings != null ?
                    JsonConvert.DeserializeObject<SourceLastStopwatchTag>(jsonSettings, JsonSerializerSettingsFactory.Instance) : null;
            }
        }

        /// <summary>
        /// Reads the TimerLastDurations setting in the same way. Each call opens a fresh
        /// connection, so reading several settings means several opens.
        /// </summary>
        public SourceLastTimerDurations GetLastTimerDurations(CancellationToken cancellationToken)
        {
            using (var profiler = ExecutionProfiler.Start("Reading timer"))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                const string settingName = "TimerLastDurations";

                cancellationToken.ThrowIfCancellationRequested();

                var command = $"SELECT SettingValue FROM DatabaseSettings WHERE SettingName = '{settingName}'";
                var jsonSettings = connection.ExecuteScalar<string>(command);

                return jsonSettings != null ?
                    JsonConvert.DeserializeObject<SourceLastTimerDurations>(jsonSettings, JsonSerializerSettingsFactory.Instance) : null;
            }
        }
    }
}
