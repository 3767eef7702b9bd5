/*
 * Reads folder rows from a SQL Server Compact source database as SourceFolder objects, either up
 * to a row limit or for a chosen set of ids, and holds a nested helper class for turning rows into
 * three-int keys that are grouped and ordered. Both readers are iterators, so no connection is
 * opened until enumeration starts. The connection and named scope stay open until enumeration ends
 * or the enumerator is disposed. Rows map by position: columns 0 and 2 are ints, and columns 1 and
 * 3 are strings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Core;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// The limit is formatted into the query template, so a limit of 500 ends up as text inside
        /// the SQL.
        /// </summary>
        public IEnumerable<SourceFolder> ReadFolder(int limit, CancellationToken cancellationToken)
        {
            // Because this is an iterator, this check runs on the first MoveNext rather than when
            // the method is called.
            cancellationToken.ThrowIfCancellationRequested();
            using (NamedScope.Begin(StringTable.Get(15333), null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                string query = string.Format(StringTable.Get(15307), limit);
                foreach (object[] row in connection.Query(query, Array.Empty<KeyValuePair<string, object>>()))
                {
                    // Checked before each row so cancellation stops mid-read; the exception
                    // unwinds both using blocks and closes the connection.
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceFolder(
                        row[0].As<int>(),
                        row[1].As<string>(),
                        row[2].As<int>(),
                        row[3].As<string>());
                }
            }
        }

        public IEnumerable<SourceFolder> ReadSelectedFolders(int[] selectedIds, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (NamedScope.Begin(StringTable.Get(15333), null))
            using (SqlCeConnection connection = OpenConnection(cancellationToken))
            {
                // The ids are joined with a separator between a prefix and a suffix, so {3, 7}
                // gives prefix + "3" + separator + "7" + suffix. An empty array leaves only the
                // prefix followed by the suffix.
                string query = StringTable.Get(15237) + string.Join<int>(StringTable.Get(12132), selectedIds) + StringTable.Get(14386);
                foreach (object[] row in connection.Query(query, Array.Empty<KeyValuePair<string, object>>()))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceFolder(
                        row[0].As<int>(),
                        row[1].As<string>(),
                        row[2].As<int>(),
                        row[3].As<string>());
                }
            }
        }

        /// <summary>
        /// The static delegate fields hold bound methods of the single Instance so that repeated
        /// LINQ calls can reuse them.
        /// </summary>
        [Serializable]
        internal sealed class FolderSelectors
        {
            public static Func<string, string> TextNormalizer;
            public static Func<string, string> NameNormalizer;
            public static Func<object[], Trio<int, int, int>> RowKeyFactory;
            public static Func<Trio<int, int, int>, int> KeyCodeSelector;
            public static Func<IGrouping<int, Trio<int, int, int>>, int> GroupCodeSelector;
            public static Func<Trio<int, int, int>, int> SortKeySelector;
            public static Func<Trio<int, int, int>, int> SortPositionSelector;
            public static Func<IGrouping<int, Trio<int, int, int>>, int[]> OrderedCodesSelector;
            public static readonly FolderSelectors Instance = new FolderSelectors();

            /// <summary>
            /// Wraps the text with the same string on both sides.
            /// </summary>
            internal string NormalizeText(string text)
            {
                return StringTable.Get(14384) + text + StringTable.Get(14384);
            }

            internal string NormalizeName(string name)
            {
                return StringTable.Get(14384) + name + StringTable.Get(14384);
            }

            internal Trio<int, int, int> ReadKey(object[] row)
            {
                return new Trio<int, int, int>(row[0].As<int>(), row[1].As<int>(), row[2].As<int>());
            }

            internal int KeyCode(Trio<int, int, int> item)
            {
                return item.Item1;
            }

            internal int GroupCode(IGrouping<int, Trio<int, int, int>> group)
            {
                return group.Key;
            }

            /// <summary>
            /// Orders the group's items by Item2 and returns their Item3 values; for example,
            /// (5,2,10) and (5,1,20) give [20, 10].
            /// </summary>
            internal int[] OrderedCodes(IGrouping<int, Trio<int, int, int>> group)
            {
                // Each delegate is created on first use and then reused. There is no lock, so
                // concurrent first calls can each assign an equivalent delegate.
                if (SortKeySelector == null)
                {
                    SortKeySelector = new Func<Trio<int, int, int>, int>(Instance.SortKey);
                }
                if (SortPositionSelector == null)
                {
                    SortPositionSelector = new Func<Trio<int, int, int>, int>(Instance.SortPosition);
                }
                return group.OrderBy(SortKeySelector).Select(SortPositionSelector).ToArray();
            }

            internal int SortKey(Trio<int, int, int> item)
            {
                return item.Item2;
            }

            internal int SortPosition(Trio<int, int, int> item)
            {
                return item.Item3;
            }
        }
    }
}
