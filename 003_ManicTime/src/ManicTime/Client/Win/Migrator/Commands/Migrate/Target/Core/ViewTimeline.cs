/*
 * Holds one target view timeline as plain settable properties, with no logic of its own;
 * ServerTimelineHelper compares new keys against TimelineKey of those in
 * MigrationInfo.ViewTimelines.
 */
using System;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public class ViewTimeline
    {
        public int TimelineId { get; set; }

        public string TimelineKey { get; set; }

        public string SchemaName { get; set; }

        public string BaseSchemaName { get; set; }

        public string DisplayName { get; set; }

        public int DisplayOrder { get; set; }

        public string SourceType { get; set; }

        public string SourceAddress { get; set; }

        public int UpdateInterval { get; set; }

        public string Timestamp { get; set; }

        public DateTime UpdatedUtcTime { get; set; }

        /// <summary>
        /// Plugin-specific settings by key name, in the shape the plugin helpers build, such as
        /// Name, Username or Location.
        /// </summary>
        public Dictionary<string, object> Properties { get; set; }
    }
}
