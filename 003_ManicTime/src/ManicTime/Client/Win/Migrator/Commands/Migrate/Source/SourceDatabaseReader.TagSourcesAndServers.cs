/*
 * Reads tag source instance documents, their cache documents and server settings from the source
 * database as lazily enumerated sequences. Each method runs one query on its own connection,
 * opened inside a named scope, and turns every returned row into a document or server object. JSON
 * columns are deserialized with settings from JsonSerializerSettingsFactory, and the id column is
 * copied onto the result.
 */
using System.Collections.Generic;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        private IEnumerable<SourceTagSourceInstanceDocument> ReadTagSourceInstanceDocuments(CancellationToken cancellationToken)
        {
            // Because the method is an iterator, this check and the connection opening below run
            // only when enumeration starts, not when the method is called.
            cancellationToken.ThrowIfCancellationRequested();

            using (NamedScope.Begin(StringTable.Get(13035), null))
            using (var connection = OpenConnection(cancellationToken))
            {
                var sql = StringTable.Get(12877);
                // The connection stays open until the caller finishes or disposes the enumeration,
                // so stopping early still releases it through the using blocks.
                foreach (var row in connection.Query(sql))
                {
                    var document = JsonConvert.DeserializeObject<SourceTagSourceInstanceDocument>(
                        row[0].As<string>(),
                        JsonSerializerSettingsFactory.Create());
                    // The id comes from the second column rather than the JSON, so it is assigned
                    // after deserialization and replaces any value the JSON set.
                    document.DocumentId = row[1].As<int>();
                    yield return document;
                }
            }
        }

        private IEnumerable<SourceTagSourceInstanceCacheDocument> ReadTagSourceInstanceCacheDocuments(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using (NamedScope.Begin(StringTable.Get(13015), null))
            using (var connection = OpenConnection(cancellationToken))
            {
                var sql = StringTable.Get(12973);
                foreach (var row in connection.Query(sql))
                {
                    var document = JsonConvert.DeserializeObject<SourceTagSourceInstanceCacheDocument>(
                        row[0].As<string>(),
                        JsonSerializerSettingsFactory.Create());
                    // Links the cache document to its tag source instance by the id in the second
                    // column.
                    document.TagSourceInstanceId = row[1].As<int>();
                    yield return document;
                }
            }
        }

        private IEnumerable<SourceServer> ReadServers(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using (NamedScope.Begin(StringTable.Get(13290), null))
            using (var connection = OpenConnection(cancellationToken))
            {
                var sql = StringTable.Get(13130);
                foreach (var row in connection.Query(sql))
                {
                    var server = new SourceServer();
                    server.ServerId = row[0].As<int>();
                    server.Url = row[1].As<string>();
                    server.Username = row[2].As<string>();
                    server.Password = row[3].As<string>();
                    server.SyncTagsFromServer = row[4].As<bool>();
                    // The stored integer is cast directly to the enum, so a value outside its
                    // defined members is kept as is without error.
                    server.ApproveServerTagsType = (ApproveServerTagsType)row[5].As<int>();
                    yield return server;
                }
            }
        }
    }
}
