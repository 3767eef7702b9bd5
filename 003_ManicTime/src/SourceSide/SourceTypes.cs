/*
 * Declares the types that the source database's stored settings and plug-in data are read into,
 * along with shared serializer settings and an XML helper. Settings stored as JSON, such as the
 * active tag state, stopwatch, timer and pomodoro tags, pinned tags and an invoicing plug-in's
 * settings, map onto plain property classes. Plug-in text data is XML, and each text-data type's
 * FromXml turns it into an object through TextDataXml. SourceSettingDatabaseEntry and
 * SourceLastDurationKeyValuePair hold the table and column names that the settings queries are
 * built from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Serializer settings for the JSON documents of the source database and of the new store.
    /// </summary>
    public static class JsonSerializerSettingsFactory
    {
        /// <summary>
        /// Instance is built once, when the type is first used. Create returns a new object on
        /// every call, so SourceSerialization's settings are a separate object from Instance,
        /// though both have default values.
        /// </summary>
        public static readonly JsonSerializerSettings Instance = Create();

        public static JsonSerializerSettings Create()
        {
            return new JsonSerializerSettings();
        }
    }

    public static class SourceSerialization
    {
        public static readonly JsonSerializerSettings JsonSerializerSettings = JsonSerializerSettingsFactory.Create();
    }

    /// <summary>
    /// Reads a plug-in's text data: XML written by XmlSerializer for the type.
    /// </summary>
    internal static class TextDataXml
    {
        public static T Read<T>(string xml) where T : new()
        {
            // Null or empty text gives a default-constructed T, which is why T must have a
            // parameterless constructor; callers get an object with default properties, never
            // null.
            if (string.IsNullOrEmpty(xml))
            {
                return new T();
            }

            using (var reader = new StringReader(xml))
            {
                // A new XmlSerializer is created on every call. The XML elements must match the
                // public properties of T, and malformed XML makes Deserialize throw.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    /// <summary>
    /// The source's key/value settings table.
    /// </summary>
    public static class SourceSettingDatabaseEntry
    {
        public const string TableName = "DatabaseSettings";
    }

    public class SourceLastDurationKeyValuePair
    {
        /// <summary>
        /// GetSettings builds its query on the DatabaseSettings table from these two column names.
        /// </summary>
        public const string KeyColumnName = "SettingName";
        public const string ValueColumnName = "SettingValue";

        public string Key { get; set; }

        public TimeSpan Value { get; set; }
    }

    /// <summary>
    /// The active-tag controller state; its fields are carried over as stored.
    /// </summary>
    public class SourceLastActiveTagController
    {
        /// <summary>
        /// Every JSON property with no matching member goes into this dictionary, and because the
        /// class has no other members, every property does. Starting as an empty dictionary keeps
        /// Values non-null unless a caller sets it to null.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; } = new Dictionary<string, JToken>();
    }

    public class SourceLastStopwatchTag
    {
        public string[] Tags { get; set; }

        public string Notes { get; set; }
    }

    public class SourceLastTimerDurations
    {
        public List<SourceLastDurationKeyValuePair> DurationList { get; set; }
    }

    public class SourceLastPomodoroTag
    {
        public const string SettingsKey = "LastPomodoroTag";

        /// <summary>
        /// The work and break tags use the same shape as the stopwatch tag, so LoadLastPomodoroTag
        /// converts both with one helper.
        /// </summary>
        public SourceLastStopwatchTag WorkTag { get; set; }

        public SourceLastStopwatchTag BreakTag { get; set; }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    public class SourcePinnedTag
    {
        public string[] Tags { get; set; }

        public string Notes { get; set; }
    }

    /// <summary>
    /// The stored pinned-tags setting; Migrate gives its pins, none when the list is missing.
    /// </summary>
    public class SourcePinnedTagsDocument
    {
        public SourcePinnedTag[] PinnedTags { get; set; }

        public SourcePinnedTag[] Migrate()
        {
            return PinnedTags ?? new SourcePinnedTag[0];
        }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// The invoicing tag source's settings as the source stored them (JSON).
    /// </summary>
    public class SourceFreshBooksTagSourceSettings
    {
        public FreshBooksOAuthCredentials FreshBooksOAuthCredentials { get; set; }
        public FreshBooksProjectDto[] ProjectModelItems { get; set; }
        public DateTime? LastWorkUpdateFrom { get; set; }
        public DateTime? LastWorkUpdateTo { get; set; }
        public bool EnableRounding { get; set; }
        public RoundingOption RoundingOption { get; set; }
        public int RoundingPrecisionInMinutes { get; set; }
        public bool NeverRoundToZero { get; set; }
        public FreshBooksSyncGroupOption GroupByOption { get; set; }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    /// <summary>
    /// XmlSerializer reads the public properties. The nullable ones stay null when their elements
    /// are missing from the XML.
    /// </summary>
    [Serializable]
    public class AutoTagTimelineTextData
    {
        public string Name { get; set; }
        public string Expression { get; set; }
        public AutoTagType RuleType { get; set; }
        public int? MinDuration { get; set; }
        public ApplyTo? Monitored { get; set; }
        public string Category { get; set; }
        public string Icon { get; set; }
        public string Abbreviation { get; set; }
        public bool? IsActive { get; set; }

        /// <summary>
        /// Passes the text to TextDataXml.Read, so empty text gives an instance with all properties
        /// null.
        /// </summary>
        public static AutoTagTimelineTextData FromXml(string xml) => TextDataXml.Read<AutoTagTimelineTextData>(xml);
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto
{
    [Serializable]
    public class ExchangeCalendarTextData
    {
        public string CalendarName { get; set; }
        public string Username { get; set; }
        public string ExchangeServerAddress { get; set; }
        public string CalendarId { get; set; }

        public static ExchangeCalendarTextData FromXml(string xml) => TextDataXml.Read<ExchangeCalendarTextData>(xml);
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto
{
    [Serializable]
    public class ExchangeConversationHistoryCallsTextData
    {
        public string Username { get; set; }
        public string ExchangeServerAddress { get; set; }

        public static ExchangeConversationHistoryCallsTextData FromXml(string xml) => TextDataXml.Read<ExchangeConversationHistoryCallsTextData>(xml);
    }
}
