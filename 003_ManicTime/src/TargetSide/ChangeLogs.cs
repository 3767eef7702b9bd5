using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// A position in a change log: the storage that numbered the change and its number there.
    /// </summary>
    public class RandomSequence
    {
        public string StorageId { get; set; }
        public int Value { get; set; }

        public RandomSequence(string storageId, int value)
        {
            StorageId = storageId;
            Value = value;
        }
    }

    public static class RandomSequenceExtensions
    {
        /// <summary>
        /// The position after this one; with no position yet (null) a new storage id starts at 1.
        /// </summary>
        public static RandomSequence Next(this RandomSequence sequence)
        {
            return sequence == null
                ? new RandomSequence(Guid.NewGuid().ToString("N"), 1)
                : new RandomSequence(sequence.StorageId, sequence.Value + 1);
        }
    }

    public static class EntityTypes
    {
        public const string Folder = "Folder";
        public const string Group = "Group";
        public const string GroupList = "GroupList";
        public const string Activity = "Activity";
    }

    /// <summary>
    /// An entity's column values by column name.
    /// </summary>
    public class EntityValues : Dictionary<string, object>
    {
        public T GetValue<T>(string columnName)
        {
            return (T)this[columnName];
        }
    }

    /// <summary>
    /// One change of a change log: entity type and id, its values and its sequence position.
    /// </summary>
    public class Change
    {
        public int Id { get; set; }
        public string EntityType { get; set; }
        public int EntityId { get; set; }
        public EntityValues Values { get; set; }
        public RandomSequence RandomSequence { get; set; }
    }

    /// <summary>
    /// The state of one timeline's change log: its key, the first and last sequence positions
    /// stored and the highest change id.
    /// </summary>
    public class ChangeLog
    {
        public string Key { get; set; }
        public RandomSequence FirstSequence { get; set; }
        public RandomSequence LastSequence { get; set; }
        public int LastChangeId { get; set; }
    }

    public static class ChangeLogSchemas
    {
        public static readonly ChangeLogSchema Application = new ChangeLogSchema("ApplicationTimeline");
        public static readonly ChangeLogSchema ComputerUsage = new ChangeLogSchema("ComputerUsageTimeline");
        public static readonly ChangeLogSchema Document = new ChangeLogSchema("DocumentTimeline");

        public static readonly ChangeLogSchema[] All = { Application, ComputerUsage, Document };
    }
}

namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    /// <summary>
    /// A timeline schema's entities. Folders and groups are identified by their Key column, a group
    /// list by its GroupIds column (the new group ids), activities by nothing.
    /// </summary>
    public class ChangeLogSchema
    {
        private readonly Dictionary<string, EntitySchema> entities;

        public string Name { get; }

        public ChangeLogSchema(string name)
        {
            Name = name;
            entities = new[]
            {
                new EntitySchema(EntityTypes.Folder, "Key"),
                new EntitySchema(EntityTypes.Group, "Key"),
                new EntitySchema(EntityTypes.GroupList, "GroupIds"),
                new EntitySchema(EntityTypes.Activity, null)
            }.ToDictionary(e => e.Name);
        }

        public EntitySchema GetEntitySchema(string entityType)
        {
            return entities[entityType];
        }
    }

    public class EntitySchema
    {
        public string Name { get; }
        public string IdentityColumnName { get; }

        public EntitySchema(string name, string identityColumnName)
        {
            Name = name;
            IdentityColumnName = identityColumnName;
        }
    }
}

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey
{
    /// <summary>
    /// Where an entity with this key is found: its type, the storage that numbered it and its id.
    /// </summary>
    public class EntityKeyItem
    {
        public string EntityType { get; }
        public string Key { get; }
        public string StorageId { get; }
        public int EntityId { get; }

        public EntityKeyItem(string entityType, string key, string storageId, int entityId)
        {
            EntityType = entityType;
            Key = key;
            StorageId = storageId;
            EntityId = entityId;
        }
    }

    public interface IChangeLogEntityKeyIndexDatabase
    {
        Task AddAsync(IDatabaseTransaction transaction, IEnumerable<EntityKeyItem> items, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Keeps the index in the entity_key_index table; an item already indexed is written once.
    /// </summary>
    public class ChangeLogEntityKeyIndexDatabase : IChangeLogEntityKeyIndexDatabase
    {
        public async Task AddAsync(IDatabaseTransaction transaction, IEnumerable<EntityKeyItem> items, CancellationToken cancellationToken)
        {
            foreach (var item in items)
            {
                await transaction.ExecuteAsync(
                    "INSERT OR IGNORE INTO entity_key_index (entity_type, entity_key, storage_id, entity_id) VALUES (@type, @key, @storage, @id)",
                    new[]
                    {
                        DbQueryParameter.Create("type", item.EntityType),
                        DbQueryParameter.Create("key", item.Key),
                        DbQueryParameter.Create("storage", item.StorageId),
                        DbQueryParameter.Create("id", item.EntityId)
                    },
                    cancellationToken).ConfigureAwait(false);
            }
        }
    }
}

namespace Shared.Storage.Serialization.Dtos
{
    using Shared.Storage.Timelines.ChangeLogs;

    /// <summary>
    /// The stored form of a change.
    /// </summary>
    public class ChangeDto
    {
        public int Id { get; set; }
        public string EntityType { get; set; }
        public int EntityId { get; set; }
        public string StorageId { get; set; }
        public int Sequence { get; set; }
        public Dictionary<string, object> Values { get; set; }

        public static ChangeDto CreateFrom(Change change)
        {
            return new ChangeDto
            {
                Id = change.Id,
                EntityType = change.EntityType,
                EntityId = change.EntityId,
                StorageId = change.RandomSequence?.StorageId,
                Sequence = change.RandomSequence?.Value ?? 0,
                Values = change.Values
            };
        }
    }
}
