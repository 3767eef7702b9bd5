/*
 * Immutable holder of one source folder's id, display name, integer color and key, all four set
 * once by the constructor.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceFolder
    {
        public SourceFolder(int folderId, string displayName, int color, string key)
        {
            FolderId = folderId;
            DisplayName = displayName;
            Color = color;
            Key = key;
        }

        public int FolderId { get; }

        public string DisplayName { get; }

        public int Color { get; }

        public string Key { get; }
    }
}
