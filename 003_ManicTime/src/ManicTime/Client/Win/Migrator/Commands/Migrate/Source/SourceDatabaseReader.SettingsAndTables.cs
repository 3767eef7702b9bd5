/*
 * Reads settings and table rows from a SQL Server Compact source database and turns them into
 * typed source records. The settings readers look up one row of the settings table by key and
 * return null when no value comes back, or else deserialize the stored JSON. The table readers
 * select every column of one table and map each row by column position into a record. Each public
 * method opens its own connection through OpenConnection and disposes it when done, so calls share
 * no connection and may run in any order. The row readers are lazy iterators and touch the
 * database only once enumeration starts.
 */
using Finkit.ManicTime.Shared.Database;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public SourceLastPomodoroTag GetLastPomodoroTag(CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                // Checked again after the open, so a cancel that arrives while the database file
                // is opening stops the method before the query runs.
                cancellationToken.ThrowIfCancellationRequested();
                var command =
                    $"SELECT {SourceLastDurationKeyValuePair.ValueColumnName} " +
                    $"FROM {SourceSettingDatabaseEntry.TableName} " +
                    $"WHERE {SourceLastDurationKeyValuePair.KeyColumnName} = @{nameof(SourceLastPomodoroTag.SettingsKey)}";
                var json
                    = connection.ExecuteScalar<string>(
                        sql: command, parameters: new[] { new KeyValuePair<string, object>(nameof(SourceLastPomodoroTag.SettingsKey), SourceLastPomodoroTag.SettingsKey) });
                // A missing setting gives null rather than an empty object, so callers must test
                // for null. A stored value that is not valid JSON makes JsonConvert throw instead
                // of returning null.
                return
                    json == null
                        ? null
                        : JsonConvert.DeserializeObject<SourceLastPomodoroTag>(json, JsonSerializerSettingsFactory.Create());
            }
        }

        /// <summary>
        /// Same key lookup as GetLastPomodoroTag, with only the key and the target type changed. A
        /// change to the settings table columns has to be repeated in all three settings readers
        /// and in GetSequenceValue.
        /// </summary>
        public SourceRecentSearches GetRecentSearches(CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var command =
                    $"SELECT {SourceLastDurationKeyValuePair.ValueColumnName} " +
                    $"FROM {SourceSettingDatabaseEntry.TableName} " +
                    $"WHERE {SourceLastDurationKeyValuePair.KeyColumnName} = @{nameof(SourceRecentSearches.SettingsKey)}";
                var json
                    = connection.ExecuteScalar<string>(
                        sql: command, parameters: new[] { new KeyValuePair<string, object>(nameof(SourceRecentSearches.SettingsKey), SourceRecentSearches.SettingsKey) });
                // Null passes through unchanged here too, so an absent recent-search entry is not
                // the same as an empty list.
                return
                    json == null
                        ? null
                        : JsonConvert.DeserializeObject<SourceRecentSearches>(json, JsonSerializerSettingsFactory.Create());
            }
        }

        /// <summary>
        /// Same settings lookup again, keyed by SourceQuickBooksExportSettings.SettingsKey and
        /// deserialized with the shared serializer settings.
        /// </summary>
        public SourceQuickBooksExportSettings GetQuickBooksExportSettings(CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var command =
                    $"SELECT {SourceLastDurationKeyValuePair.ValueColumnName} " +
                    $"FROM {SourceSettingDatabaseEntry.TableName} " +
                    $"WHERE {SourceLastDurationKeyValuePair.KeyColumnName} = @{nameof(SourceQuickBooksExportSettings.SettingsKey)}";
                var json
                    = connection.ExecuteScalar<string>(
                        sql: command, parameters: new[] { new KeyValuePair<string, object>(nameof(SourceQuickBooksExportSettings.SettingsKey), SourceQuickBooksExportSettings.SettingsKey) });
                return
                    json == null
                        ? null
                        : JsonConvert.DeserializeObject<SourceQuickBooksExportSettings>(json, JsonSerializerSettingsFactory.Create());
            }
        }

        /// <summary>
        /// Calling this iterator runs nothing. The connection opens on the first MoveNext and stays
        /// open until the loop ends or the enumerator is disposed, so callers should finish or
        /// dispose the enumeration (foreach does both).
        /// </summary>
        public IEnumerable<SourceTimelineShare> GetTimelineShares(CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // SELECT * makes the ordinals below depend on the physical column order of the
                // table, not on column names.
                var command =
                    $"SELECT * " +
                    $"FROM {SourceTimelineShare.TableName}";
                var objects
                    = connection.ExecuteReader(
                        sql: command);
                foreach (var @object in objects)
                {
                    // Checked before each row so a long table can be stopped between rows. The
                    // exception leaves through the using block, which still disposes the
                    // connection.
                    cancellationToken.ThrowIfCancellationRequested();
                    // Columns are taken by position: index 7 is never read, and owner comes from
                    // index 2 although it is passed last. Flags become bools by a nonzero test, so
                    // a stored 1 gives true and 0 gives false. Each cast unboxes directly, so a
                    // column holding a different numeric type, such as a long where int is cast,
                    // throws InvalidCastException.
                    yield
                        return new SourceTimelineShare(
                            id: (int)@object[0],
                            timelineId: (int)@object[1],
                            accessCode: (string)@object[3],
                            isLocked: (int)@object[4] != 0,
                            hasExpired: (int)@object[5] != 0,
                            expiresAt: (string)@object[6],
                            personalizationProperties: (string)@object[8],
                            description: (string)@object[9],
                            createdAt: (string)@object[10],
                            owner: (string)@object[2]);
                }
            }
        }

        /// <summary>
        /// Same lazy, one-connection-per-enumeration pattern as GetTimelineShares, applied to the
        /// timeline table.
        /// </summary>
        public IEnumerable<SourceTimeline> ReadTimelines(CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var command =
                    $"SELECT * " +
                    $"FROM {SourceTimeline.TableName}";
                var objects
                    = connection.ExecuteReader(
                        sql: command);
                foreach (var @object in objects)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Only ordinals 0 to 5 and 9 are read. Columns 6 to 8 are skipped, and guid
                    // comes from index 2 while name comes from index 3.
                    yield
                        return new SourceTimeline(
                            id: (int)@object[0],
                            version: (int)@object[1],
                            name: (string)@object[3],
                            color: (string)@object[4],
                            guid: (string)@object[2],
                            lastEndTime: (string)@object[5],
                            folderName: (string)@object[9]);
                }
            }
        }

        /// <summary>
        /// Reads FreshBooks per-project documents lazily, one record per row, including the stored
        /// access and refresh token strings.
        /// </summary>
        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> ReadFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var command =
                    $"SELECT * " +
                    $"FROM {SourceFreshBooksDailyTimeEntryPerProjectDocument.TableName}";
                var objects
                    = connection.ExecuteReader(
                        sql: command);
                foreach (var @object in objects)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The seven columns map in table order, from 0 to 6, with the JSON payload
                    // left as a raw string for later handling.
                    yield
                        return new SourceFreshBooksDailyTimeEntryPerProjectDocument(
                            id: (int)@object[0],
                            settingsId: (int)@object[1],
                            accessToken: (string)@object[2],
                            refreshToken: (string)@object[3],
                            createdAt: (string)@object[4],
                            modifiedAt: (string)@object[5],
                            jsonDictionary: (string)@object[6]);
                }
            }
        }

        /// <summary>
        /// Lazily reads every tag source instance document. Rows come back in whatever order the
        /// engine returns, since the query has no ORDER BY.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstanceDocuments(CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var command =
                    $"SELECT * " +
                    $"FROM {SourceTagSourceInstanceDocument.TableName}";
                var objects
                    = connection.ExecuteReader(
                        sql: command);
                foreach (var @object in objects)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Ordinals 0 to 6 map in order. The document data and description stay as raw
                    // strings and are not parsed here.
                    yield
                        return new SourceTagSourceInstanceDocument(
                            tagSourceIndex: (int)@object[0],
                            subIndex: (int)@object[1],
                            tagSourceName: (string)@object[2],
                            tagSourceGuid: (string)@object[3],
                            documentGuid: (string)@object[4],
                            documentData: (string)@object[5],
                            documentDescription: (string)@object[6]);
                }
            }
        }

        /// <summary>
        /// Reads the cached variant of the tag source documents. It has the same first seven
        /// columns as GetTagSourceInstanceDocuments, plus a cache id and a cache flag.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetTagSourceInstanceCacheDocuments(CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var command =
                    $"SELECT * " +
                    $"FROM {SourceTagSourceInstanceCacheDocument.TableName}";
                var objects
                    = connection.ExecuteReader(
                        sql: command);
                foreach (var @object in objects)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // isInCache is read as a nullable long and null becomes 0. For example, a row
                    // with no flag yields 0 and a row with 1 yields 1.
                    yield
                        return new SourceTagSourceInstanceCacheDocument(
                            tagSourceIndex: (int)@object[0],
                            subIndex: (int)@object[1],
                            tagSourceName: (string)@object[2],
                            tagSourceGuid: (string)@object[3],
                            documentGuid: (string)@object[4],
                            documentData: (string)@object[5],
                            documentDescription: (string)@object[6],
                            documentCacheId: (string)@object[7],
                            isInCache: (long?)@object[8] ?? 0);
                }
            }
        }

        /// <summary>
        /// Lazily reads the server list. Each server's documents come separately from
        /// GetServerDocuments and are linked back by serverId.
        /// </summary>
        public IEnumerable<SourceServer> GetServers(CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var command =
                    $"SELECT * " +
                    $"FROM {SourceServer.TableName}";
                var objects
                    = connection.ExecuteReader(
                        sql: command);
                foreach (var @object in objects)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // version is read from index 1 as a nullable long and kept nullable, unlike
                    // id, which must be a non-null int. name through lastConnected take indexes 2
                    // to 5 in order.
                    yield
                        return new SourceServer(
                            id: (int)@object[0],
                            name: (string)@object[2],
                            url: (string)@object[3],
                            guid: (string)@object[4],
                            version: (long?)@object[1],
                            lastConnected: (string)@object[5]);
                }
            }
        }

        /// <summary>
        /// Reads server documents lazily. Each row carries the id of its owning server rather than
        /// being grouped under it.
        /// </summary>
        public IEnumerable<SourceServerDocument> GetServerDocuments(CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var command =
                    $"SELECT * " +
                    $"FROM {SourceServerDocument.TableName}";
                var objects
                    = connection.ExecuteReader(
                        sql: command);
                foreach (var @object in objects)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Columns 0 to 5 map in table order. key and data are kept as raw strings.
                    yield
                        return new SourceServerDocument(
                            id: (int)@object[0],
                            serverId: (int)@object[1],
                            key: (string)@object[2],
                            data: (string)@object[3],
                            createdAt: (string)@object[4],
                            modifiedAt: (string)@object[5]);
                }
            }
        }

        /// <summary>
        /// Sequence values are stored as rows of the settings table, keyed by sequenceName.
        /// Identifiers are bracket-quoted here, unlike in the other settings queries.
        /// </summary>
        public int? GetSequenceValue(string sequenceName, CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The interpolation only produces the literal @KeyParameterName. The same string
                // must appear as the bound key below, or the parameter will not match.
                var command = $"SELECT [{SourceLastDurationKeyValuePair.ValueColumnName}] " +
                    $"FROM [{SourceSettingDatabaseEntry.TableName}] " +
                    $"WHERE [{SourceLastDurationKeyValuePair.KeyColumnName}] = @{"KeyParameterName"}";
                // The result type is nullable and no default is substituted, so whatever
                // ExecuteScalar gives for an absent key reaches the caller unchanged.
                return
                    connection.ExecuteScalar<int?>(
                        sql: command,
                        parameters: new[]
                        {
                            new KeyValuePair<string, object>(
                                key: "KeyParameterName",
                                value: sequenceName)
                        });
            }
        }

        /// <summary>
        /// Returns an already opened connection built from the connectionString field. The caller
        /// owns it and must dispose it, which every method here does with a using block.
        /// </summary>
        private SqlCeConnection OpenConnection(CancellationToken cancellationToken)
        {
            // Checked before the connection is created, so a cancelled operation never opens the
            // database file.
            cancellationToken.ThrowIfCancellationRequested();
            var connection = new SqlCeConnection(connectionString);
            connection.Open();
            return connection;
        }
    }
}
