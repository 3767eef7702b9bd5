/*
 * Creates timelines in the SQL document store and defines how their change logs are kept.
 * TimelineService registers Timeline (keyed by TimelineKey) and ChangeLogDto. Its
 * CreateTimelineAsync writes a timeline and a change log under one fresh key within the caller's
 * transaction. SqlTimelineDatabaseProvider describes a change log's tables, named from the same
 * key through SqlTimelineDatabaseHelpers. ChangeLogDtoExtensions copy fields between the stored
 * ChangeLogDto and SqlChangeLog.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;
using Shared.Storage.Timelines.ChangeLogs;

namespace Shared.Storage.Timelines
{
    /// <summary>
    /// A timeline of the new store: its key (which also keys its change log) and its schema.
    /// </summary>
    public class Timeline
    {
        public string TimelineKey { get; set; }
        public string SchemaName { get; set; }
    }

    public interface ITimelineService
    {
        Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, string schemaName, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Creates a timeline under a new key together with its empty change log.
    /// </summary>
    public class TimelineService : ITimelineService
    {
        private readonly SqlDocumentDatabase documentDatabase;

        public TimelineService(SqlDocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            documentDatabase.Configure(DocumentConfiguration.Create<Timeline>().PrimaryKey(x => x.TimelineKey, key => key));
            // Both document types are configured before any create, since CreateTimelineAsync
            // writes each of them.
            documentDatabase.Configure(ChangeLogDto.Configuration);
        }

        public async Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, string schemaName, CancellationToken cancellationToken)
        {
            // Format "N" gives 32 hex digits without hyphens, so the key is plain enough to embed
            // in the table names built by SqlTimelineDatabaseHelpers.
            var timeline = new Timeline { TimelineKey = Guid.NewGuid().ToString("N"), SchemaName = schemaName };
            await documentDatabase.CreateAsync(transaction, timeline, cancellationToken).ConfigureAwait(false);
            // The change log shares the timeline's key and leaves its sequences and LastChangeId
            // at their defaults. Both creates use the same transaction, so the caller commits or
            // drops the pair together.
            await documentDatabase.CreateAsync(transaction, new ChangeLogDto { Key = timeline.TimelineKey }, cancellationToken).ConfigureAwait(false);
            // The object built here is returned; it is not read back from the store.
            return timeline;
        }
    }
}

namespace Shared.Storage.Databases.Sql.Timelines
{
    /// <summary>
    /// A change log as stored: the change log and its document id.
    /// </summary>
    public class SqlChangeLog : ChangeLog
    {
        public int Id { get; set; }
    }

    public interface ISqlTimelineDatabaseProvider
    {
        DbTable CreateTable(string changeLogKey);
    }

    /// <summary>
    /// Each change log has a content table (content_id, content) and a change table
    /// (change_sequence, content_id), both created with the first content row.
    /// </summary>
    public class SqlTimelineDatabaseProvider : ISqlTimelineDatabaseProvider
    {
        public DbTable CreateTable(string changeLogKey)
        {
            // Only the content table is described by name and columns. Both CREATE statements use
            // IF NOT EXISTS, so running them against existing tables leaves those tables as they
            // are.
            return new DbTable(
                SqlTimelineDatabaseHelpers.GetContentTableNameWithSchema(changeLogKey),
                new[] { "content_id", "content" },
                $"CREATE TABLE IF NOT EXISTS {SqlTimelineDatabaseHelpers.GetContentTableNameWithSchema(changeLogKey)} (content_id INTEGER PRIMARY KEY, content BLOB NOT NULL)",
                $"CREATE TABLE IF NOT EXISTS {SqlTimelineDatabaseHelpers.GetChangeTableNameWithSchema(changeLogKey)} (change_sequence INTEGER NOT NULL, content_id INTEGER NOT NULL)");
        }
    }

    public static class SqlTimelineDatabaseHelpers
    {
        public static string GetContentTableNameWithSchema(string changeLogKey)
        {
            // For key "abc" this gives main."content_abc"; GetChangeTableNameWithSchema gives
            // main."changes_abc" for the same key.
            return "main." + Quote("content_" + changeLogKey);
        }

        public static string GetChangeTableNameWithSchema(string changeLogKey)
        {
            return "main." + Quote("changes_" + changeLogKey);
        }

        private static string Quote(string name)
        {
            // Embedded double quotes are doubled, as SQL identifier quoting requires: a"b becomes
            // "a""b".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}

namespace Shared.Storage.Databases.Sql.Timelines.Dto
{
    /// <summary>
    /// The stored document of a change log, keyed by the change log key.
    /// </summary>
    public class ChangeLogDto
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public RandomSequence FirstSequence { get; set; }
        public RandomSequence LastSequence { get; set; }
        public int LastChangeId { get; set; }

        /// <summary>
        /// This is a property, so each read builds a new configuration. UseAtomicSave stores a copy
        /// whose Id comes from metadata.InternalId rather than from the caller's object.
        /// </summary>
        public static DocumentConfiguration<ChangeLogDto> Configuration =>
            DocumentConfiguration.Create<ChangeLogDto>()
                .WithName("ChangeLog")
                .KeyProtection(x => x.Id)
                .PrimaryKey(x => x.Key, key => key)
                .UseAtomicSave((dto, metadata) => new ChangeLogDto
                {
                    Id = metadata.InternalId,
                    Key = dto.Key,
                    FirstSequence = dto.FirstSequence,
                    LastSequence = dto.LastSequence,
                    LastChangeId = dto.LastChangeId
                });
    }

    public static class ChangeLogDtoExtensions
    {
        public static SqlChangeLog ToChangeLog(this ChangeLogDto dto)
        {
            // A null DTO gives null, so a change log that was not found passes through as null.
            return dto == null
                ? null
                : new SqlChangeLog
                {
                    Id = dto.Id,
                    Key = dto.Key,
                    FirstSequence = dto.FirstSequence,
                    LastSequence = dto.LastSequence,
                    LastChangeId = dto.LastChangeId
                };
        }

        /// <summary>
        /// changeLog must not be null, because its fields are read directly. Both converters and
        /// UseAtomicSave copy the same five fields, so a new field has to be added in all three.
        /// </summary>
        public static ChangeLogDto ToChangeLogDto(this SqlChangeLog changeLog)
        {
            return new ChangeLogDto
            {
                Id = changeLog.Id,
                Key = changeLog.Key,
                FirstSequence = changeLog.FirstSequence,
                LastSequence = changeLog.LastSequence,
                LastChangeId = changeLog.LastChangeId
            };
        }
    }
}
