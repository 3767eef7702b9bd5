using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Oblatix.ManicTime.Shared.AppSettings;
using Shared.Storage.AppSettings;
using Shared.Storage.QuickBooksSettings;
using Newtonsoft.Json;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Serialization.Dtos;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

// Forwarders the migration steps (MigrationStartupService*.cs) call under opaque names. Each one
// hands on to the member it stands for, as read from its call sites.

internal static class Profiler
{
    public static IDisposable Measure(string name, object data) => new EmptyScope();
}

internal static class Logger
{
    public static void Info(string message) => MigratorConsoleWriter.Write(new ConsoleEntry.Info(message));
}

internal static class LogWriter
{
    public static void Write(string message) => Debug.WriteLine(message);
    public static void Info(string message) => Debug.WriteLine(message);
}

internal static class LogWriter2
{
    public static void Write(string message, string value) => Debug.WriteLine(message + value);
}

internal static class MessageFormatter
{
    public static string Format(string message) => message;
}

internal static class TextFormatter
{
    public static string Format(string text) => text;
}

internal static class ValueFormatter
{
    public static string Format(string value) => value;
    public static string Format(ChangeLogSchema schema) => schema.Name;
}

internal static class StringFormatter
{
    public static string Concat(string a, string b, string c) => string.Concat(a, b, c);
}

internal static class StringMatcher
{
    public static bool Matches(string a, string b) => string.Equals(a, b);
}

internal static class NameComparer
{
    public static bool Matches(string a, string b) => string.Equals(a, b);
}

internal static class SelfHolder045
{
    public static bool AreEqual(string a, string b) => string.Equals(a, b);
}

internal static class SingletonHolder300
{
    public static bool Matches(string a, string b) => string.Equals(a, b);
}

internal static class SchemaNameReader
{
    public static string GetSchemaName(SourceTimeline timeline) => timeline.TypeName;
}

internal static class TimelineKeyReader
{
    public static string GetKey(SourceTimeline timeline) => timeline.TypeName;
}

internal static class SourceActivityResolver
{
    public static int Resolve(SourceTimeline timeline) => timeline.TimelineId;
}

internal static class SourceFolderAccessor
{
    public static string GetName(SourceFolder folder) => folder.DisplayName;
}

internal static class TimelineKeyProvider
{
    public static string GetKey(Timeline timeline) => timeline.TimelineKey;
}

internal static class SourceKeyResolver
{
    public static string Resolve(Timeline timeline) => timeline.TimelineKey;
}

internal static class SequenceFactory
{
    public static Action<long> CreateProgress(ProgressReport progressReport, long totalValue, double totalPercent) => progressReport.GetReporter(totalValue, totalPercent);
}

internal static class ProgressTracker
{
    public static void Complete(Action<long> progress, long value) => progress(value);
}

internal static class TaskRunner
{
    public static Task Run(Func<Task> function, CancellationToken cancellationToken) => Task.Run(function, cancellationToken);
}

internal static class ChangeIdentifierFactory
{
    public static ConcurrentQueue<Change> Create() => new ConcurrentQueue<Change>();
}

internal static class KeyIndexSource
{
    public static IEqualityComparer<string> GetComparer() => StringComparer.Ordinal;
}

internal static class KeyIndexBuilder
{
    public static Dictionary<string, int> Create(IEqualityComparer<string> comparer) => new Dictionary<string, int>(comparer);
}

internal static class StringIndexBuilder
{
    public static Dictionary<string, int> Create() => new Dictionary<string, int>();
}

internal static class DictionaryFactory2
{
    public static Dictionary<int, int> Create() => new Dictionary<int, int>();
}

internal static class TagIdMapWriter
{
    public static void Add(Dictionary<int, int> map, int key, int value) => map[key] = value;
}

internal static class TagIdMapReader
{
    public static bool ContainsKey(Dictionary<int, int> map, int key) => map.ContainsKey(key);
}

internal static class EntityKeyFactory
{
    public static List<EntityKeyItem> Create() => new List<EntityKeyItem>();
}

internal static class EntityKeyItemsBuilder
{
    public static EntityKeyItem[] Build(List<EntityKeyItem> items) => items.ToArray();
}

internal static class ChangeCountReader
{
    public static int Read(Tuple<int, int> counts) => counts.Item1;
}

internal static class SingletonHolder384
{
    public static int Read(Tuple<int, int> counts) => counts.Item2;
}

internal static class RandomSequenceFactory
{
    public static RandomSequence FromChange(Change change) => change.RandomSequence;
}

internal static class SequenceRangeFactory
{
    public static RandomSequence FromChange(Change change) => change.RandomSequence;
}

internal static class SingletonHolder316
{
    public static Pair<int, Change[]> Create(int index, Change[] changes) => new Pair<int, Change[]>(index, changes);
}

internal static class SingletonHolder317
{
    public static int GetIndex(Pair<int, Change[]> pair) => pair.Item1;
}

internal static class SingletonHolder318
{
    public static Change[] GetChanges(Pair<int, Change[]> pair) => pair.Item2;
}

internal static class SingletonHolder319
{
    public static byte[] Serialize(ChangeDto[] changes) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(changes));
}

internal static class SingletonHolder320
{
    public static Triple<int, Change[], byte[]> Create(int index, Change[] changes, byte[] content) => new Triple<int, Change[], byte[]>(index, changes, content);
}

internal static class SingletonHolder321
{
    public static int Compute(Triple<int, Change[], byte[]> item) => item.Item1;
}

internal static class SingletonHolder273
{
    public static string GetTableName(Change change) => change.EntityType;
}

internal static class SingletonHolder377
{
    public static EntityKeyItem Create(Change change, string key) => new EntityKeyItem(change.EntityType, key, change.RandomSequence.StorageId, change.EntityId);
}

internal static class SingletonHolder239
{
    public static int? GetId(SourceActivity activity) => activity.GroupId;
}

internal static class SingletonHolder238
{
    public static int? GetParentId(SourceActivity activity) => activity.GroupListId;
}

internal static class SingletonHolder250
{
    public static IEnumerable<int> GetGroupIds(SourceGroupList groupList) => groupList.GroupIds;
}

internal static class SingletonHolder261
{
    public static int? GetId(SourceGroup group) => group.FolderId;
}

internal static class SingletonHolder200
{
    public static int GetValue(ref int? value) => value.Value;
}

internal static class NullableIntChecker
{
    public static bool HasValue(ref int? value) => value.HasValue;
}

/// <summary>
/// Name tests the computer-usage and document steps make on source values.
/// </summary>
internal static class MigrationNameExtensions
{
    public static bool AreEquals(this string schemaName, ChangeLogSchema schema) => string.Equals(schemaName, schema.Name);

    public static bool IsInIds(this int id, int[] ids) => ids.Contains(id);

    /// <summary>
    /// A group that the source keeps only while it is used counts as inactive.
    /// </summary>
    public static bool IsActive(this SourceGroup group) => !group.DeleteWhenNotUsed;
}

internal static class ChangeLogIdProvider
{
    public static int GetId(SqlChangeLog changeLog) => changeLog.Id;
}

internal static class ChangeLogIdFormatter
{
    public static string Format(ChangeLog changeLog) => changeLog.Key;
}

internal static class ChangeLogBuilder
{
    public static ChangeLog Build(SqlChangeLog changeLog) => changeLog;
}

/// <summary>
/// Widens the stored change log's sequence range by the migrated changes: a first position is kept
/// when the log already has one, the last one moves to the newest change.
/// </summary>
internal static class TimelineChangeMerger
{
    public static ChangeLog Merge(ChangeLog changeLog, RandomSequence firstSequence, RandomSequence lastSequence, object unused)
    {
        return new ChangeLog
        {
            Key = changeLog.Key,
            FirstSequence = changeLog.FirstSequence ?? firstSequence,
            LastSequence = lastSequence ?? changeLog.LastSequence,
            LastChangeId = changeLog.LastChangeId
        };
    }
}

internal static class SequenceMerger
{
    public static ChangeLog Merge(ChangeLog changeLog, int maxChangeId)
    {
        changeLog.LastChangeId = Math.Max(changeLog.LastChangeId, maxChangeId);
        return changeLog;
    }
}

internal static class TimelineWriter
{
    public static SqlChangeLog Build(ChangeLog changeLog, int id)
    {
        return new SqlChangeLog { Id = id, Key = changeLog.Key, FirstSequence = changeLog.FirstSequence, LastSequence = changeLog.LastSequence, LastChangeId = changeLog.LastChangeId };
    }
}

internal static class SelfHolder017
{
    public static DynamicSettings Get() => new DynamicSettings();
}

internal static class SettingsTargetWriter
{
    public static Task SaveAsync(SettingsDatabase database, DynamicSettings settings, CancellationToken cancellationToken) => database.SaveAsync(settings, cancellationToken);
}

internal static class RecentSearchTargetWriter
{
    public static Task<RecentSearches> SaveAsync(RecentSearchesDatabase database, RecentSearches recentSearches, CancellationToken cancellationToken) => database.SaveAsync(recentSearches, cancellationToken);
}

internal static class QuickBooksSettingsTargetWriter
{
    public static Task<QuickBooksSettings> SaveAsync(QuickBooksSettingsDatabase database, QuickBooksSettings settings, CancellationToken cancellationToken) => database.SaveAsync(settings, cancellationToken);
}

internal static class TagSourceInstanceSourceReader
{
    public static Tuple<int, TagSourceInstanceDocument>[] Read(SourceDatabaseReader reader, MigrationInfo migrationInfo, CancellationToken cancellationToken) => TagSourceHelper.CreateTagSourceInstanceDocuments(reader, migrationInfo, cancellationToken);
}

internal static class TagCombinationSourceReader
{
    public static TagCombinationListDto[] Read(SourceDatabaseReader reader, Dictionary<int, int> migratedTagSourceInstanceIdMap, CancellationToken cancellationToken) => TagSourceHelper.CreateTagSourceInstanceCacheDocuments(reader, migratedTagSourceInstanceIdMap, cancellationToken);
}

internal static class TagSourceInstanceTargetWriter
{
    public static Task<TagSourceInstanceDocument> SaveAsync(TagSourceInstanceDatabase database, TagSourceInstanceDocument document, CancellationToken cancellationToken) => database.SaveAsync(document, cancellationToken);
}

internal static class TagCombinationTargetWriter
{
    public static Task<TagCombinationListDto> SaveAsync(TagCombinationListDatabase database, TagCombinationListDto combination, CancellationToken cancellationToken) => database.SaveAsync(combination, cancellationToken);
}

internal static class TagSourceInstanceDocumentAccessor
{
    public static int GetId(TagSourceInstanceDocument document) => document.TagSourceInstanceId;
}
