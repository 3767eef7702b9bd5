using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.ServerTags
{
	public static class ServerTagsHelper
	{
		/// <summary>
		/// Returns null when the source belongs to another server; callers must treat null as "skip
		/// this entry".
		/// </summary>
		public static SourceTagSourceInstanceDocument MigrateDocument(
			SourceTagSourceInstanceDocument document,
			MigrationInfo migrationInfo)
		{
			var sourceSettings = (SourceServerTagSourceSettings)JsonConvert.DeserializeObject(document.SerializedSettings, typeof(SourceServerTagSourceSettings));

			ServerTagSourceSettings settings;
			// Only the primary server's tag source is kept. Its settings are reset
			// to an empty tag.
			if (migrationInfo.PrimarySourceServerId == sourceSettings.ServerId)
				settings = new ServerTagSourceSettings(tag: string.Empty);
			else
				return null;

			document.SerializedSettings = JsonConvert.SerializeObject(settings, JsonSerializerSettingsFactory.Create());

			return document;
		}
	}
}
