/*
 * Target-side shapes for the migrator: id constants for tag-source kinds and timeline schemas,
 * DTOs in the form the new client stores them, and two thin wrappers over DocumentDatabase. Each
 * wrapper registers its document type in its constructor, so the type is configured before its
 * SaveAsync can run. SaveAsync then hands the object to CreateAsync. Performance.Measure returns a
 * disposable, so a step can be wrapped in a using block.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Tag source kinds by their service provider id, as stored with each tag source.
    /// </summary>
    public static class DataSourceTypeId
    {
        public const string Project = "Project";
        /// <summary>
        /// The stored id is "File", not the constant's name, so comparisons against stored tag
        /// sources must use this value.
        /// </summary>
        public const string ManicTimeFile = "File";
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins
{
    public static class SchemaConst
    {
        public const string ExchangeConversationHistoryCallsSchemaName = "ExchangeConversationHistoryCallsTimeline";
        public const string SkypeCallsSchemaName = "SkypeCallsTimeline";
        public const string GoogleCalendarSchemaName = "GoogleCalendarTimeline";
        public const string ExchangeCalendarSchemaName = "ExchangeCalendarTimeline";
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    /// <summary>
    /// The active-tag controller state, carried over field by field as it was stored.
    /// </summary>
    public class LastActiveTagController
    {
        /// <summary>
        /// On deserialization, every JSON property without a matching member lands in Values. On
        /// serialization, those entries are written back as top-level properties, so all stored
        /// fields pass through without a typed member for each.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; } = new Dictionary<string, JToken>();
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
    public class RecentSearch
    {
        public string SearchText { get; set; }
        public string TimelineKey { get; set; }
    }

    public class RecentSearches
    {
        public RecentSearch[] Searches { get; set; }
    }

    public class RecentSearchesDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public RecentSearchesDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // This runs once per wrapper instance; RecentSearches gets no primary key here, unlike
            // TagCombinationListDto below.
            documentDatabase.Configure(DocumentConfiguration.Create<RecentSearches>());
        }

        public Task<RecentSearches> SaveAsync(RecentSearches recentSearches, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(recentSearches, cancellationToken);
        }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class ServerTagSourceSettings
    {
        public string Tag { get; }

        public ServerTagSourceSettings(string tag)
        {
            Tag = tag;
        }
    }

    public class TagCombinationDto
    {
        public string[] Tags { get; }
        public long DurationInSeconds { get; }

        public TagCombinationDto(string[] tags, long durationInSeconds)
        {
            Tags = tags;
            DurationInSeconds = durationInSeconds;
        }
    }

    /// <summary>
    /// The cached tag combinations of one tag source instance.
    /// </summary>
    public class TagCombinationListDto
    {
        /// <summary>
        /// This id is also the primary key that TagCombinationListDatabase configures for the
        /// document.
        /// </summary>
        public int TagSourceInstanceId { get; set; }
        public TagCombinationDto[] TagCombinations { get; set; }
        public long UnknownDuration { get; set; }
    }

    public class TagCombinationListDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TagCombinationListDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // The key is the instance id as text, mapped back unchanged: instance 42 is stored
            // under "42", which gives one key per tag source instance.
            documentDatabase.Configure(DocumentConfiguration.Create<TagCombinationListDto>()
                .PrimaryKey(x => x.TagSourceInstanceId.ToString(), key => key));
        }

        public Task<TagCombinationListDto> SaveAsync(TagCombinationListDto tagCombinationList, CancellationToken cancellationToken)
        {
            // CreateAsync adds a new document; nothing here updates an existing list for the same
            // instance.
            return documentDatabase.CreateAsync(tagCombinationList, cancellationToken);
        }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public class FreshBooksOAuthCredentials
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime? ExpiresAtUtc { get; set; }
    }

    public class FreshBooksProjectDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server
{
    /// <summary>
    /// A server connection of the new client; a null Url means the server has no settings.
    /// </summary>
    public class SettingsServerDto
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool SyncTagsFromServer { get; set; }
    }
}

/// <summary>
/// Scope of a timed step; the migrator keeps no timings, so the scope does nothing.
/// </summary>
internal static class Performance
{
    /// <summary>
    /// The name is not used, and each call returns a new EmptyScope.
    /// </summary>
    public static IDisposable Measure(string name)
    {
        return new EmptyScope();
    }
}
