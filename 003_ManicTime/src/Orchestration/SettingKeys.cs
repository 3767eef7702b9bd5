namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Names of the settings the settings step reads from the source and writes to the target.
    /// </summary>
    public static class SettingKeys
    {
        public const string SourceLastCheckDate = "LastCheckDate";

        public const string LastCheckDate = "LastCheckDate";
    }

    /// <summary>
    /// Setting entries whose name the settings step looks for among the source settings.
    /// </summary>
    public static class Templates
    {
        public static readonly SettingTemplate JsonRenamedFoldersKeyValuePair = new SettingTemplate("JsonRenamedFoldersKeyValuePair");
    }

    public sealed class SettingTemplate
    {
        public SettingTemplate(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
