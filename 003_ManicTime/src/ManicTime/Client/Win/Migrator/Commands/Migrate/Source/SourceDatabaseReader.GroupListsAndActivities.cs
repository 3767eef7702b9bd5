/*
 * Reads group lists and activities from a SQL Server Compact source database as lazily yielded
 * sequences. Each method opens its own connection, checks for cancellation between steps and
 * builds result objects from row columns read by position. Group lists first load a lookup table
 * from one query, then attach each list's entry, or an empty array, from it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Infrastructure;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// As an iterator, nothing runs until enumeration starts; the scope and connection are
        /// disposed when enumeration finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerable<SourceGroupList> GetSourceGroupLists(CancellationToken cancellationToken, params int[] groupIds)
        {
            using (NamedScope.Begin(StringTable.Get(14789), null))
            using (var source = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Ids are joined with commas into the SQL text, so groupIds {3, 7} become "3,7".
                var sqlWhere = StringTable.Get(14760) + string.Join(",", groupIds) + StringTable.Get(14386);
                // The lookup table is built eagerly here, before the list rows are read, and is
                // indexed below by the first column of each list row.
                var lists = source.Query(sqlWhere, Array.Empty<KeyValuePair<string, object>>())
                    .Select(FolderSelectors.Instance.ReadKey)
                    .GroupBy(FolderSelectors.Instance.KeyCode)
                    .ToDictionary(FolderSelectors.Instance.GroupCode, FolderSelectors.Instance.OrderedCodes);
                cancellationToken.ThrowIfCancellationRequested();
                const string command = "select [ListId], [GroupId], [Title] from [List] where [GroupId] in ( select [GroupId] from [Group] where [GroupId] in ({0}))";
                // The same comma-joined ids fill the {0} placeholder of the command.
                var result = source.Query(string.Format(command, string.Join(",", groupIds)), Array.Empty<KeyValuePair<string, object>>());
                foreach (var item in result)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // A list with no entry in the lookup table gets an empty array rather than
                    // null.
                    yield return new SourceGroupList(
                        item[0].As<int>(),
                        item[1].As<bool>(),
                        item[2].As<int?>(),
                        lists.TryGetValue(item[0].As<int>(), out var groupIdsOfList) ? groupIdsOfList : Array.Empty<int>());
                }
            }
        }

        public IEnumerable<SourceActivity> GetSourceActivities(CancellationToken cancellationToken, int activityIdFilter)
        {
            using (var source = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The filter value is formatted directly into the SQL text.
                var sqlcommand = StringTable.Get(16099) + string.Format(StringTable.Get(16235), activityIdFilter);
                var queryScope = NamedScope.Begin(StringTable.Get(15873), null);
                try
                {
                    var result = source.Query(sqlcommand, Array.Empty<KeyValuePair<string, object>>());
                    foreach (var item in result)
                    {
                        // The scope spans only the wait for the first row; clearing it makes later
                        // rows skip this.
                        queryScope?.Dispose();
                        queryScope = null;
                        cancellationToken.ThrowIfCancellationRequested();
                        yield return new SourceActivity(
                            item[0].As<int>(),
                            item[1].As<string>(),
                            item[2].As<int?>(),
                            item[6].As<int?>(),
                            DateTimeHelper.CreateDateTimeOffset(item[15].As<DateTime>(), item[14].As<DateTime>()),
                            DateTimeHelper.CreateDateTimeOffset(item[16].As<DateTime>(), item[12].As<DateTime>()),
                            item[34].As<string>());
                    }
                }
                finally
                {
                    // Disposes the scope when no row arrived, or when enumeration stopped before
                    // the first one.
                    queryScope?.Dispose();
                }
            }
        }
    }
}
