using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// What the store assigns on a write: the document's id, a new timestamp and the write time.
    /// </summary>
    public class DocumentMetadata
    {
        public int InternalId { get; }
        public string MetadataId => InternalId.ToString(CultureInfo.InvariantCulture);
        public string Timestamp { get; }
        public DateTime LastWriteUtcTime { get; }
        public DateTime ModifiedOn => LastWriteUtcTime;

        public DocumentMetadata(int internalId, string timestamp, DateTime lastWriteUtcTime)
        {
            InternalId = internalId;
            Timestamp = timestamp;
            LastWriteUtcTime = lastWriteUtcTime;
        }
    }

    public static class DocumentConfiguration
    {
        public static DocumentConfiguration<T> Create<T>()
        {
            return new DocumentConfiguration<T>();
        }
    }

    /// <summary>
    /// How documents of one type are stored: the type name, the document's own id (0 = not stored
    /// yet), the key text and how the returned copy is stamped. A type with neither id nor key has
    /// a single document.
    /// </summary>
    public class DocumentConfiguration<T>
    {
        public string Name { get; private set; } = typeof(T).Name;
        public Func<T, int> Id { get; private set; }
        public Func<T, string> Key { get; private set; }
        public Func<T, string> IdKey { get; private set; }
        public Func<T, DocumentMetadata, T> Stamp { get; private set; } = (document, metadata) => document;

        public DocumentConfiguration<T> WithName(string name)
        {
            Name = name;
            return this;
        }

        public DocumentConfiguration<T> WithPrimaryKey(Func<T, int> id, bool unused)
        {
            Id = id;
            return this;
        }

        public DocumentConfiguration<T> KeyProtection(Func<T, int> id)
        {
            Id = id;
            return this;
        }

        /// <summary>
        /// The key is the formatted id passed through the second function, taken after the id is
        /// assigned.
        /// </summary>
        public DocumentConfiguration<T> WithIdFormat(Func<T, string> idFormat, Func<string, string> keyFromId)
        {
            IdKey = document => keyFromId(idFormat(document));
            return this;
        }

        /// <summary>
        /// The key is read from the document; a write with a key already stored replaces that
        /// document.
        /// </summary>
        public DocumentConfiguration<T> PrimaryKey(Func<T, string> key, Func<string, string> normalize)
        {
            Key = document => normalize(key(document));
            return this;
        }

        // The members below name properties stored with the document; they are kept in its JSON.
        public DocumentConfiguration<T> WithUpdatedTime(Func<T, DateTime> updatedTime, bool unused) => this;

        public DocumentConfiguration<T> AddProperty<TProperty>(Func<T, TProperty> property) => this;

        public DocumentConfiguration<T> Property<TProperty>(Func<T, TProperty> property) => this;

        public DocumentConfiguration<T> UseAtomicSave(Func<T, DocumentMetadata, T> stamp)
        {
            Stamp = stamp;
            return this;
        }

        public DocumentConfiguration<T> WithMetadataUpdating(Func<T, DocumentMetadata, T> stamp)
        {
            Stamp = stamp;
            return this;
        }
    }

    /// <summary>
    /// Selects stored documents of a type: All, or All[key] for the one key.
    /// </summary>
    public class DocumentQuery
    {
        public static readonly DocumentQuery All = new DocumentQuery(null);

        public string Key { get; }

        private DocumentQuery(string key)
        {
            Key = key;
        }

        public DocumentQuery this[string key] => new DocumentQuery(key);
    }

    public abstract class DocumentDatabase
    {
        private readonly ConcurrentDictionary<Type, object> configurations = new ConcurrentDictionary<Type, object>();

        public void Configure<T>(DocumentConfiguration<T> configuration)
        {
            configurations[typeof(T)] = configuration;
        }

        protected DocumentConfiguration<T> GetConfiguration<T>()
        {
            return configurations.TryGetValue(typeof(T), out var configuration)
                ? (DocumentConfiguration<T>)configuration
                : DocumentConfiguration.Create<T>();
        }

        /// <summary>
        /// Creates and updates are the same write: the document is stored under its id or key,
        /// replacing one stored there, and the stamped copy is returned.
        /// </summary>
        public abstract Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken);

        public Task<T> UpdateAsync<T>(T document, CancellationToken cancellationToken)
        {
            return CreateAsync(document, cancellationToken);
        }
    }

    /// <summary>
    /// Documents as JSON rows of the documents table; new ids come from the sequence named after
    /// the document type.
    /// </summary>
    public class SqlDocumentDatabase : DocumentDatabase
    {
        private readonly SqliteDocumentDatabaseProvider provider;
        private readonly SqliteSequence sequence;

        public SqlDocumentDatabase(SqliteDocumentDatabaseProvider provider, SqliteSequence sequence)
        {
            this.provider = provider;
            this.sequence = sequence;
        }

        public override async Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken)
        {
            using (var transaction = await provider.GetSqlDatabase().BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                var result = await CreateAsync(transaction, document, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
                return result;
            }
        }

        public Task<T> UpdateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            return CreateAsync(transaction, document, cancellationToken);
        }

        public async Task<T> CreateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            var key = configuration.Key?.Invoke(document);
            var id = configuration.Id?.Invoke(document) ?? (key == null ? 1 : 0);
            if (id == 0 && key != null)
            {
                var rows = await transaction.QueryAsync(
                    "SELECT id FROM documents WHERE type = @type AND key = @key",
                    new[] { DbQueryParameter.Create("type", configuration.Name), DbQueryParameter.Create("key", key) },
                    cancellationToken).ConfigureAwait(false);
                id = rows.Select(r => Convert.ToInt32(r[0])).FirstOrDefault();
            }
            if (id == 0)
                id = await sequence.NextAsync(transaction, configuration.Name, cancellationToken).ConfigureAwait(false);

            var now = DateTime.UtcNow;
            var stamped = configuration.Stamp(document, new DocumentMetadata(id, now.Ticks.ToString(CultureInfo.InvariantCulture), now));
            key = key ?? configuration.IdKey?.Invoke(stamped) ?? id.ToString(CultureInfo.InvariantCulture);
            await transaction.ExecuteAsync(
                "INSERT OR REPLACE INTO documents (type, id, key, json, timestamp, updated_utc) VALUES (@type, @id, @key, @json, @timestamp, @updated)",
                new[]
                {
                    DbQueryParameter.Create("type", configuration.Name),
                    DbQueryParameter.Create("id", id),
                    DbQueryParameter.Create("key", key),
                    DbQueryParameter.Create("json", JsonConvert.SerializeObject(stamped)),
                    DbQueryParameter.Create("timestamp", now.Ticks.ToString(CultureInfo.InvariantCulture)),
                    DbQueryParameter.Create("updated", now.ToString("o", CultureInfo.InvariantCulture))
                },
                cancellationToken).ConfigureAwait(false);
            return stamped;
        }

        public async Task<IEnumerable<T>> GetAsync<T>(IDatabaseTransaction transaction, DocumentQuery query, CancellationToken cancellationToken)
        {
            var rows = await transaction.QueryAsync(
                "SELECT json FROM documents WHERE type = @type AND (@key IS NULL OR key = @key) ORDER BY id",
                new[] { DbQueryParameter.Create("type", GetConfiguration<T>().Name), DbQueryParameter.Create("key", query.Key) },
                cancellationToken).ConfigureAwait(false);
            return rows.Select(r => JsonConvert.DeserializeObject<T>((string)r[0])).ToArray();
        }
    }

    public static class DocumentDbStringExtensions
    {
        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string GetMd5Hash(this string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }
}
