/*
 * Sends a source timeline, by its type name, to the plugin helper that derives its target values.
 * Defaults are set first: the view key is the given key, the source address and schema name come
 * from the source timeline, and properties is null. Each helper overwrites only the out values it
 * takes, so the others keep their defaults, and the helper's boolean is returned unchanged.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins
{
    public static class TimelinePluginsHelper
    {
        public static bool MigrateTargetValues(SourceTimeline sourceTimeline,
            string timelineKey, MigrationInfo migrationInfo,
            out string viewTimelineKey, out string sourceAddress, out string schemaName,
            out Dictionary<string, object> properties)
        {
            viewTimelineKey = timelineKey;

            //mandatory
            var schemaNameSource = sourceTimeline.TypeName;
            sourceAddress = sourceTimeline.SourceAddress;
            schemaName = sourceTimeline.TypeName;
            
            //optional
            properties = null;

            // A helper must assign every out value passed to it, so after a failed server timeline
            // check viewTimelineKey may be null.
            switch (schemaNameSource)
            {
                case "ServerTimeline":
                    return ServerTimelineHelper.MigrateTargetValues(sourceTimeline, out viewTimelineKey, out sourceAddress, migrationInfo);
                case SchemaConst.SkypeCallsSchemaName:
                    // Only the schema name changes here: properties stays null and the text data
                    // is not read.
                    return SkypeCallsHelper.MigrateTargetValues(out schemaName);
                case "OutlookCalendarTimeline":
                    return OutlookCalendarHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                case "MovesTimeline":
                    return MovesHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                case SchemaConst.ExchangeConversationHistoryCallsSchemaName:
                    return ExchangeConversationHistoryCallsHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                case SchemaConst.GoogleCalendarSchemaName:
                    return GoogleCalendarHelper.MigrateTargetValues(sourceTimeline.TextData, out viewTimelineKey, out properties);
                case SchemaConst.ExchangeCalendarSchemaName:
                    return ExchangeCalendarHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
                case "AutoTagTimeline":
                    return AutoTagTimelineHelper.MigrateTargetValues(sourceTimeline.TextData, out properties);
            }

            // Reached only by type names with no case, so the defaults stand and success is
            // reported.
            return true;
        }
    }
}
