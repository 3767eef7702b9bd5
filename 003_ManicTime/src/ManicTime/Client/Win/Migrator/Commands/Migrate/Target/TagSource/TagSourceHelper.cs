/*
 * Converts tag source instances and their cached tag combinations from a source database into
 * target documents. CreateTagSourceInstanceDocuments reads each instance and passes it through a
 * per-provider migration step that may rewrite or drop it. It then maps what is left to a
 * TagSourceInstanceDocument with deserialized settings. CreateTagSourceInstanceCacheDocuments
 * takes a map from source instance ids to migrated ids and rebuilds each mapped instance's cache
 * under its new id, skipping instances that have no cache.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public static class TagSourceHelper
    {
        public static Tuple<int, TagSourceInstanceDocument>[] CreateTagSourceInstanceDocuments(SourceDatabaseReader sourceDatabaseReader, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            // Only entries that survive MigrateDocuments are converted; each is paired with its
            // source id so callers can map old ids to new ones.
            return sourceDatabaseReader
                .GetTagSourceInstanceDocuments(cancellationToken)
                .MigrateDocuments(sourceDatabaseReader, migrationInfo, cancellationToken)
                .Select(entry => Tuple.Create(entry.DocumentId, Create(entry)))
                .ToArray();
        }

        public static TagCombinationListDto[] CreateTagSourceInstanceCacheDocuments(SourceDatabaseReader sourceDatabaseReader, Dictionary<int, int> migratedTagSourceInstanceIdMap, CancellationToken cancellationToken)
        {
            // Read once into an array so that each map entry below searches memory instead of
            // re-reading the source; each search is linear.
            var sourceTagSourceInstanceCacheDocuments = sourceDatabaseReader
                .GetTagSourceInstanceCacheDocuments(cancellationToken)
                .ToArray();

            return migratedTagSourceInstanceIdMap
                .Select(kvp =>
                {
                    // The first cache with the old id wins. If there is none, Create returns null
                    // and the Where filter drops it. For example, map {5→12} with a cache for 5
                    // gives a list whose TagSourceInstanceId is 12.
                    var source = sourceTagSourceInstanceCacheDocuments.FirstOrDefault(c => c.TagSourceInstanceId == kvp.Key);
                    return Create(source, kvp.Value);
                })
                .Where(l => l != null)
                .ToArray();
        }

        /// <summary>
        /// Lazy iterator: items are converted one at a time only as the caller enumerates, here
        /// forced by ToArray.
        /// </summary>
        private static IEnumerable<SourceTagSourceInstanceDocument> MigrateDocuments(this IEnumerable<SourceTagSourceInstanceDocument> source, SourceDatabaseReader sourceDatabaseReader, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            foreach (var item in source)
            {
                var type = item.ServiceProviderId;
                SourceTagSourceInstanceDocument converted;
                switch (type)
                {
                    case DataSourceTypeId.Project:
                        converted = ServerTags.ServerTagsHelper.MigrateDocument(item, migrationInfo);
                        break;

                    case DataSourceTypeId.ManicTimeFile:
                        converted = FreshBooks.FreshBooksHelper.MigrateDocument(item, sourceDatabaseReader, cancellationToken);
                        break;

                    // Instances of any other provider pass through unchanged.
                    default:
                        converted = item;
                        break;
                }

                // A helper that returns null removes that instance from the migration, so it
                // yields no id pair at all.
                if (converted == null)
                {
                    continue;
                }

                yield return converted;
            }
        }

        private static TagSourceInstanceDocument Create(SourceTagSourceInstanceDocument source)
        {
            var document = new TagSourceInstanceDocument();
            document.Name = source.Name;
            document.ServiceProviderId = source.ServiceProviderId;
            document.StartingTags = source.StartingTags;
            document.IsApprovedTagSource = source.IsApprovedTagSource;

            // Missing settings become an empty string because DeserializeObject does not accept a
            // null input.
            var json = source.SerializedSettings ?? string.Empty;
            document.Settings = JsonConvert.DeserializeObject<ExpandoObject>(json, JsonSerializerSettingsFactory.Create());

            return document;
        }

        private static TagCombinationListDto Create(SourceTagSourceInstanceCacheDocument source, int migratedTagSourceInstanceId)
        {
            if (source == null)
            {
                return null;
            }

            var document = new TagCombinationListDto();
            // Uses the migrated id instead of the source id so that the cache points at the new
            // instance.
            document.TagSourceInstanceId = migratedTagSourceInstanceId;
            var entries = source.GetEntries()
                .Select(e => new TagCombinationDto(e.GetTags(), e.GetDurationInSeconds()));
            document.TagCombinations = entries.ToArray();
            document.UnknownDuration = source.GetUnknownDurationInSeconds();

            return document;
        }
    }
}
