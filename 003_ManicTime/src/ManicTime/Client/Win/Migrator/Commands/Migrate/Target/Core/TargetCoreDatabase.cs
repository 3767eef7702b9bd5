/*
 * Writes migrated data into the target store. A document database holds change logs, an
 * environment record and view timelines, while SQL tables hold content rows, change rows and named
 * sequence values. The constructor registers the three document types before any method can read
 * or write them. Every method runs inside the transaction the caller passes in, so all writes
 * belong to the caller's unit of work. Most steps are wrapped in a Performance measure scope named
 * for the operation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public class TargetCoreDatabase
    {
        private readonly SqlDocumentDatabase sqlDocumentDatabase;
        private readonly ISqlTimelineDatabaseProvider sqlTimelineDatabase;

        public TargetCoreDatabase(SqlDocumentDatabase sqlDocumentDatabase, ISqlTimelineDatabaseProvider sqlTimelineDatabase)
        {
            this.sqlDocumentDatabase = sqlDocumentDatabase;
            this.sqlTimelineDatabase = sqlTimelineDatabase;
            // These registrations run once per instance, so every later get, update or create
            // already finds its document type configured.
            sqlDocumentDatabase.Configure(ChangeLogDto.Configuration);
            // Environment records are plain StringPair documents kept under their own name;
            // CreateEnvironmentDocumentAsync fills only First.
            sqlDocumentDatabase.Configure(DocumentConfiguration.Create<StringPair>().WithName("Environment"));
            sqlDocumentDatabase.Configure(DocumentConfiguration.Create<ViewTimeline>()
                .KeyProtection(x => x.TimelineId)
                .UseAtomicSave((view, metadata) =>
                {
                    // On an atomic save, the store's metadata timestamp and last-write time are
                    // copied onto the view, so the object returned from create carries the values
                    // that were actually stored.
                    view.Timestamp = metadata.Timestamp;
                    view.UpdatedUtcTime = metadata.LastWriteUtcTime;
                    return view;
                }));
        }

        public async Task<SqlChangeLog> GetChangeLogAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            using (Performance.Measure("Get Change Log"))
            {
                var result = await sqlDocumentDatabase.GetAsync<ChangeLogDto>(
                    transaction,
                    DocumentQuery.All[changeLogKey],
                    cancellationToken)
                    .ConfigureAwait(false);
                // SingleOrDefault gives null when no change log has this key and throws when more
                // than one matches.
                return result.SingleOrDefault().ToChangeLog();
            }
        }

        public async Task<SqlChangeLog> UpdateChangeLogAsync(
            IDatabaseTransaction transaction,
            SqlChangeLog changeLog,
            CancellationToken cancellationToken)
        {
            using (Performance.Measure("Update Change Log"))
            {
                // The log is converted to its DTO for the update, and the stored DTO is converted
                // back, so the caller gets the saved version, including any store-assigned values.
                return (await sqlDocumentDatabase.UpdateAsync(transaction, changeLog.ToChangeLogDto(), cancellationToken)
                    .ConfigureAwait(false)).ToChangeLog();
            }
        }

        public Task CreateEnvironmentDocumentAsync(
            IDatabaseTransaction transaction,
            string environmentId,
            CancellationToken cancellationToken)
        {
            // Because this method is not async, the measure scope closes as soon as the task is
            // returned, before the insert finishes; the same holds for the other non-async create
            // methods.
            using (Performance.Measure("Create Enviornment Document"))
            {
                return sqlDocumentDatabase
                    .CreateAsync(transaction, new StringPair { First = environmentId }, cancellationToken);
            }
        }

        public Task<ViewTimeline> CreateViewTimelineAsync(
            IDatabaseTransaction transaction,
            SourceTimeline sourceTimeline,
            string timelineKey,
            MigrationInfo migrationInfo,
            CancellationToken cancellationToken)
        {
            // A timeline its plug-in helper rejects yields a null view and nothing is written, so
            // callers must handle a null result.
            if (TimelinePluginsHelper.MigrateTargetValues(sourceTimeline, timelineKey, migrationInfo,
                out var viewTimelineKey,
                out var sourceAddress,
                out var schemaName,
                out var properties) == false)
            {
                // Returns before measuring, so rejected timelines add no timing entry.
                return Task.FromResult<ViewTimeline>(null);
            }
            using (Performance.Measure("Create View Timeline"))
            {
                var result = new ViewTimeline
                {
                    TimelineId = sourceTimeline.TimelineId,
                    TimelineKey = viewTimelineKey,
                    SchemaName = schemaName,
                    BaseSchemaName = sourceTimeline.GenericTypeName,
                    SourceType = (string.IsNullOrEmpty(sourceTimeline.SourceTypeName) ? null : sourceTimeline.SourceTypeName),
                    UpdateInterval = sourceTimeline.UpdateInterval,
                    DisplayName = sourceTimeline.DisplayName,
                    SourceAddress = sourceAddress,
                    DisplayOrder = sourceTimeline.DisplayOrder,
                    Properties = properties
                };
                // The returned task yields the view as saved, with the timestamp fields set by the
                // atomic-save hook configured in the constructor.
                return sqlDocumentDatabase.CreateAsync(transaction, result, cancellationToken);
            }
        }

        public Task CreateContentRowAsync(
            IDatabaseTransaction transaction,
            string changeLogKey,
            int contentId,
            byte[] content,
            CancellationToken cancellationToken)
        {
            using (Performance.Measure("Create Content Row"))
            {
                // The table structure depends on the change log key, so each change log writes to
                // its own content table; the row pairs the content id with the raw bytes.
                var tableStructure = sqlTimelineDatabase.CreateTable(changeLogKey);
                return transaction.InsertAsync(tableStructure,
                    new[] { new DbRow(contentId, content) },
                    cancellationToken);
            }
        }

        public Task CreateChangeRowAsync(IDatabaseTransaction transaction,
            string changeLogkey,
            int lastSequence,
            int contentId,
            CancellationToken cancellationToken)
        {
            using (Performance.Measure("Create Change Row"))
            {
                // Only the schema-qualified table name, built from the change log key, is
                // interpolated into the SQL text; the sequence number and content id are passed as
                // parameters.
                var query = $"INSERT INTO {SqlTimelineDatabaseHelpers.GetChangeTableNameWithSchema(changeLogkey)} (change_sequence, content_id) VALUES (@changeSequence, @contId)";
                return transaction.ExecuteAsync(
                    query,
                    new[]
                    {
                        DbQueryParameter.Create("changeSequence", lastSequence),
                        DbQueryParameter.Create("contId", contentId)
                    },
                    cancellationToken);
            }
        }

        /// <summary>
        /// Works as an upsert on last_sequence and is not measured. For example, the first call
        /// with name "x" and value 5 updates no rows and inserts (x, 5); a later call with 7
        /// updates that row to 7.
        /// </summary>
        public async Task SetSequenceAsync(IDatabaseTransaction transaction, string name, int value, CancellationToken cancellationToken)
        {
            int rowsAffected = await transaction.ExecuteAsync(
                        $"UPDATE last_sequence SET value = @value WHERE name = @name",
                        new DbQueryParameter[]
                        {
                            DbQueryParameter.Create("name", name),
                            DbQueryParameter.Create("value", value)
                        },
                        cancellationToken).ConfigureAwait(false);

            // Zero affected rows means no row exists for this name yet, so one is inserted in the
            // same transaction.
            if (rowsAffected == 0)
                await transaction.ExecuteAsync(
                    $"INSERT INTO last_sequence (name, value) VALUES (@name, @value)",
                    new DbQueryParameter[]
                    {
                        DbQueryParameter.Create("name", name),
                        DbQueryParameter.Create("value", value)
                    },
                    cancellationToken).ConfigureAwait(false);
        }
    }
}
