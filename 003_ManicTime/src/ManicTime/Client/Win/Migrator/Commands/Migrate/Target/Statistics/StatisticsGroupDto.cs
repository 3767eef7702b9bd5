/*
 * Immutable statistics group as stored by StatisticsDatabase: a named, ordered set of
 * StatisticsDto entries plus a storage id, timestamp and update time. Changes go through methods
 * that return new instances. Update replaces the content and keeps the storage fields, while
 * SetMetadata replaces the storage fields and keeps the content.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupDto
    {
        public int StatisticsGroupId { get; }
        public string Name { get; }
        public int DisplayOrder { get; }
        public int StatisticsGroupType { get; }
        public int? ChartType { get; }
        public int? GroupBy { get; }
        public string Timestamp { get; }
        public DateTime UpdatedUtcTime { get; }
        public IReadOnlyList<StatisticsDto> Statistics { get; }

        [JsonConstructor]
        public StatisticsGroupDto(
            int statisticsGroupId,
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            string timestamp,
            DateTime updatedUtcTime,
            IReadOnlyList<StatisticsDto> statistics)
        {
            StatisticsGroupId = statisticsGroupId;
            Name = name;
            StatisticsGroupType = statisticsGroupType;
            DisplayOrder = displayOrder;
            ChartType = chartType;
            GroupBy = groupBy;
            Timestamp = timestamp;
            UpdatedUtcTime = updatedUtcTime;
            Statistics = statistics;
        }

        /// <summary>
        /// Builds an unsaved group: StatisticsGroupId stays 0, Timestamp stays null and
        /// UpdatedUtcTime stays at its default, so SaveAsync sends it to CreateAsync. In both
        /// constructors statisticsGroupType comes before displayOrder, unlike the property order,
        /// so positional calls must follow the parameter list.
        /// </summary>
        public StatisticsGroupDto(
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            IReadOnlyList<StatisticsDto> statistics)
        {
            Name = name;
            StatisticsGroupType = statisticsGroupType;
            DisplayOrder = displayOrder;
            ChartType = chartType;
            GroupBy = groupBy;
            Statistics = statistics;
        }

        public StatisticsGroupDto Update(
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            IReadOnlyList<StatisticsDto> statistics)
        {
            // Carrying the existing id over, whether it is 0 or a real id, decides whether a later
            // SaveAsync creates or updates the document.
            return new StatisticsGroupDto(
                StatisticsGroupId,
                name,
                statisticsGroupType,
                displayOrder,
                chartType,
                groupBy,
                Timestamp,
                UpdatedUtcTime,
                statistics);
        }

        public StatisticsGroupDto SetMetadata(int statisticsGroupId, string timestamp, DateTime updatedUtcTime)
        {
            // Called from the database's metadata callback with the parsed id; for example,
            // MetadataId "12" yields a copy whose StatisticsGroupId is 12.
            return new StatisticsGroupDto(
                statisticsGroupId,
                Name,
                StatisticsGroupType,
                DisplayOrder,
                ChartType,
                GroupBy,
                timestamp,
                updatedUtcTime,
                Statistics);
        }
    }
}
