/*
 * Rewrites the serialized settings of a FreshBooks tag source from the source format into the
 * target FreshBooks settings format. It copies each setting across and pulls in the per-project
 * daily documents from the source database. The same document object is changed in place and
 * returned.
 */
using System.Linq;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
	public static class FreshBooksHelper
	{
		public static SourceTagSourceInstanceDocument MigrateDocument(
			SourceTagSourceInstanceDocument document,
			SourceDatabaseReader sourceDatabaseReader,
			System.Threading.CancellationToken cancellationToken)
		{
			var sourceSettings = (SourceFreshBooksTagSourceSettings)JsonConvert.DeserializeObject(document.SerializedSettings, typeof(SourceFreshBooksTagSourceSettings));

			var documentsSource = sourceDatabaseReader.GetFreshBooksDailyTimeEntryPerProjectDocuments(cancellationToken);

			// Each target index is rebuilt from the two source index parts, so a day and project
			// 42 give <day>_Project_42; this matches CreateIndex when the first part is in
			// yyyy-MM-dd form.
			var settings = new FreshBooksTagSourceSettings
			{
				FreshBooksOAuthCredentials = sourceSettings.FreshBooksOAuthCredentials,
				ProjectModelItems = sourceSettings.ProjectModelItems,
				LastWorkUpdateFrom = sourceSettings.LastWorkUpdateFrom,
				LastWorkUpdateTo = sourceSettings.LastWorkUpdateTo,
				EnableRounding = sourceSettings.EnableRounding,
				RoundingOption = sourceSettings.RoundingOption,
				RoundingPrecisionInMinutes = sourceSettings.RoundingPrecisionInMinutes,
				NeverRoundToZero = sourceSettings.NeverRoundToZero,
				GroupByOption = sourceSettings.GroupByOption,
				Documents = documentsSource.Select(x => new FreshBooksDailyTimeEntryPerProjectDocument
				{
					Index = x.Index1 + "_Project_" + x.Index2,
					PluginOwnedTimeEntryIds = x.PluginOwnedTimeEntryIds
				}).ToArray()
			};

			// Only SerializedSettings changes; every other field of the document passes through
			// untouched.
			document.SerializedSettings = JsonConvert.SerializeObject(settings, JsonSerializerSettingsFactory.Create());

			return document;
		}
	}
}
