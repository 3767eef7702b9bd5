/*
 * Copies data read through sourceDatabaseReader into the target stores: recent searches,
 * QuickBooks settings, general settings, and tag sources with their combination lists. Each method
 * opens a named scope, writes a debug line, reads from the source, and awaits the save on the
 * matching store. Tag sources are saved first so that their new ids can be mapped before the
 * combination lists are built. The nested classes hold lookup dictionaries and carry a matching
 * value in a field, so their methods can be passed as LINQ predicates.
 */
#pragma warning disable 8019
#pragma warning disable 1573
#pragma warning disable 1574
#pragma warning disable 1591
#pragma warning disable 8618
#pragma warning disable 8603
#pragma warning disable 8600
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using ManicTime.Client.Win.Migrator;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

internal partial class MigrationStartupService : IStartupService
{
	/// <summary>
	/// A null result from the reader means nothing is saved, so the target store is left as it was.
	/// </summary>
	public async Task MigrateRecentSearches(MigrationInfo migrationInfo, CancellationToken cancellationToken)
	{
		using (NamedScope.Begin(StringTable.Get(11633), null))
		{
			Debug.WriteLine(StringTable.Get(11622));
			RecentSearches recentSearches = RecentSearchSourceReader.Read(sourceDatabaseReader, migrationInfo, cancellationToken);
			if (recentSearches == null)
			{
				return;
			}
			await recentSearchesDatabase.SaveAsync(recentSearches, cancellationToken).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// As with recent searches, a null read skips the save entirely.
	/// </summary>
	private async Task MigrateQuickBooksSettings(CancellationToken cancellationToken)
	{
		using (NamedScope.Begin(StringTable.Get(11585), null))
		{
			Debug.WriteLine(StringTable.Get(11562));
			QuickBooksSettings quickBooksSettings = QuickBooksSettingsSourceReader.Read(sourceDatabaseReader, cancellationToken);
			if (quickBooksSettings == null)
			{
				return;
			}
			await quickBooksSettingsDatabase.SaveAsync(quickBooksSettings, cancellationToken).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// The same instance is passed by ref through the source overload and then the three Apply
	/// steps, in that order, and is saved once at the end. An exception in any step means nothing
	/// is saved.
	/// </summary>
	private async Task MigrateSettings(MigrationInfo migrationInfo, CancellationToken cancellationToken)
	{
		using (NamedScope.Begin(StringTable.Get(11529), null))
		{
			Debug.WriteLine(StringTable.Get(11524));
			DynamicSettings settings = new DynamicSettings();
			MigrateSettings(migrationInfo, ref settings, cancellationToken);
			ApplyStoredVersion(ref settings, cancellationToken);
			ApplyTagShortcuts(ref settings, cancellationToken);
			ApplyPinnedTags(ref settings, cancellationToken);
			await settingsDatabase.SaveAsync(settings, cancellationToken).ConfigureAwait(false);
		}
	}

	private async Task MigrateTagSources(MigrationInfo migrationInfo, CancellationToken cancellationToken)
	{
		using (NamedScope.Begin(StringTable.Get(11758), null))
		{
			Debug.WriteLine(StringTable.Get(11743));
			Tuple<int, TagSourceInstanceDocument>[] tagPairs = TagSourceHelper.CreateTagSourceInstanceDocuments(sourceDatabaseReader, migrationInfo, cancellationToken);
			// Keyed by source tag id. The indexer overwrites on a duplicate source id, so the last
			// saved document wins. For example, source id 5 saved as 12 gives tagIdMap[5] = 12.
			Dictionary<int, int> tagIdMap = new Dictionary<int, int>();
			foreach (Tuple<int, TagSourceInstanceDocument> pair in tagPairs)
			{
				int tagId = pair.Item1;
				TagSourceInstanceDocument document = pair.Item2;
				TagSourceInstanceDocument savedDocument = await tagSourceInstanceDatabase.SaveAsync(document, cancellationToken).ConfigureAwait(false);
				// Records the old id against the id of the document as returned by the store, not
				// the one read from the source, so the map holds the ids given by the new store.
				tagIdMap[tagId] = savedDocument.TagSourceInstanceId;
			}
			// Must run after the loop, because building the combination lists reads the completed
			// id map.
			TagCombinationListDto[] combinations = TagSourceHelper.CreateTagSourceInstanceCacheDocuments(sourceDatabaseReader, tagIdMap, cancellationToken);
			foreach (TagCombinationListDto combination in combinations)
			{
				// Saves are awaited one at a time, so each combination is stored before the next
				// starts.
				await tagCombinationListDatabase.SaveAsync(combination, cancellationToken).ConfigureAwait(false);
			}
		}
	}

	internal sealed class ChangeLogContext
	{
		public Dictionary<int, int> KnownTagIds;

		internal bool Contains(int tagId)
		{
			return !KnownTagIds.ContainsKey(tagId);
		}
	}

	/// <summary>
	/// Folders keyed by id, plus a factory from a string to a folder. Lookups scan
	/// FoldersById.Values with the matcher classes below.
	/// </summary>
	internal sealed class DocumentFolderContext
	{
		public Dictionary<int, SourceFolder> FoldersById;

		public Func<string, SourceFolder> FolderFactory;

		/// <summary>
		/// Enumerable.All returns true when FoldersById is empty. The comparison is ordinal and
		/// case-sensitive.
		/// </summary>
		internal bool AllFoldersMatch(string name)
		{
			FolderNameMatcher matcher = new FolderNameMatcher();
			matcher.Name = name;
			return FoldersById.Values.All(matcher.MatchesName);
		}

		/// <summary>
		/// Enumerable.First throws InvalidOperationException when no folder matches. When several
		/// match, it returns the first in dictionary enumeration order.
		/// </summary>
		internal SourceFolder FindFolder(string path)
		{
			FolderPathMatcher matcher = new FolderPathMatcher();
			matcher.Path = path;
			return FoldersById.Values.First(matcher.MatchesPath);
		}
	}

	/// <summary>
	/// Holds the name in a field, so MatchesName can be passed as a method group predicate.
	/// </summary>
	internal sealed class FolderNameMatcher
	{
		public string Name;

		internal bool MatchesName(SourceFolder folder)
		{
			return string.Equals(folder.DisplayName, Name);
		}
	}

	internal sealed class FolderPathMatcher
	{
		public string Path;

		internal bool MatchesPath(SourceFolder folder)
		{
			return string.Equals(folder.DisplayName, Path);
		}
	}

	internal sealed partial class ComputerUsageContext
	{
		/// <summary>
		/// Groups keyed by id, with a factory that creates a group from a string.
		/// </summary>
		public Dictionary<int, SourceGroup> GroupsById;

		public Func<string, SourceGroup> GroupFactory;
	}
}
