/*
 * Immutable description of one statistic inside a statistics group, in one of two shapes. Group
 * statistics carry a key, group keys, folder keys, an operator and visibility. Top statistics
 * carry a top count, a top type and a single folder key. Each factory fills its own fields and
 * passes null for the other shape's, so readers must expect nulls depending on the shape.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDto
    {
        public string Key { get; }
        public string Name { get; }
        public int Color { get; }
        public string SchemaName { get; }
        public string StatisticsType { get; }
        public int? TopCount { get; }
        public int? TopType { get; }
        public IReadOnlyList<StatisticsGroupKeyDto> GroupKeys { get; }
        public IReadOnlyList<string> FolderKeys { get; }
        public string FolderKey { get; }
        public string Operator { get; }
        public bool? IsVisible { get; }

        /// <summary>
        /// Newtonsoft.Json binds JSON properties to these parameters by name, so renaming a
        /// parameter away from its property breaks deserialization. The arrays are assigned
        /// directly to the read-only list properties.
        /// </summary>
        [JsonConstructor]
        public StatisticsDto(
            string key,
            string name,
            int color,
            string schemaName,
            string statisticsType,
            int? topCount,
            int? topType,
            StatisticsGroupKeyDto[] groupKeys,
            string[] folderKeys,
            string folderKey,
            string @operator,
            bool? isVisible)
        {
            Key = key;
            TopCount = topCount;
            StatisticsType = statisticsType;
            GroupKeys = groupKeys;
            Name = name;
            Color = color;
            Operator = @operator;
            FolderKeys = folderKeys;
            FolderKey = folderKey;
            TopType = topType;
            SchemaName = schemaName;
            IsVisible = isVisible;
        }

        public static StatisticsDto CreateGroupStatisticsDto(
            string key,
            string name,
            int color,
            string schemaName,
            string statisticsType,
            StatisticsGroupKeyDto[] groupKeys,
            string[] folderKeys,
            string @operator,
            bool isVisible)
        {
            return new StatisticsDto(key, name, color, schemaName, statisticsType, null, null, groupKeys, folderKeys, null, @operator, isVisible);
        }

        public static StatisticsDto CreateTopStatisticsDto(
            string name,
            int color,
            string schemaName,
            string statisticsType,
            int topCount,
            int topType,
            string folderKey)
        {
            // Key, GroupKeys, FolderKeys, Operator and IsVisible are all null for a top statistic.
            return new StatisticsDto(null, name, color, schemaName, statisticsType, topCount, topType, null, null, folderKey, null, null);
        }
    }
}
