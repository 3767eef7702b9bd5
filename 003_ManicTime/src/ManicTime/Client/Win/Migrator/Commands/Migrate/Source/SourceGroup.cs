/*
 * Holds one group as an immutable value, built either directly or by Read from a SourceDataReader
 * row of the Groups table. In Read, the nullable columns (both icons and the folder id) become
 * null instead of being read. WithoutFolder gives a changed copy, because no property has a
 * setter.
 */
using Finkit.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceGroup
    {
        public SourceGroup(
            int groupId, 
            string displayName, 
            int color, 
            byte[] icon16, 
            byte[] icon32, 
            int? folderId, 
            string textData, 
            string key, 
            bool deleteWhenNotUsed,
            bool skipColor)
        {
            GroupId = groupId;
            DisplayName = displayName;
            Color = color;
            Icon16 = icon16;
            Icon32 = icon32;
            FolderId = folderId;
            TextData = textData;
            Key = key;
            DeleteWhenNotUsed = deleteWhenNotUsed;
            SkipColor = skipColor;
        }

        public int GroupId { get; }

        public string DisplayName { get; }

        public int Color { get; }

        public byte[] Icon16 { get; }

        public byte[] Icon32 { get; }

        public int? FolderId { get; }

        public string TextData { get; }

        public string Key { get; }

        public bool DeleteWhenNotUsed { get; }
        public bool SkipColor { get; }

        /// <summary>
        /// Returns a new instance with FolderId null and leaves this one unchanged. The icon arrays
        /// are passed by reference, so both instances share them.
        /// </summary>
        public SourceGroup WithoutFolder()
        {
            return  new SourceGroup(GroupId, DisplayName, Color, Icon16, Icon32, 
                null, TextData, Key, DeleteWhenNotUsed, SkipColor);
        }

        /// <summary>
        /// One row of SELECT * FROM Groups, columns in table order.
        /// </summary>
        public static SourceGroup Read(SourceDataReader record)
        {
            // Columns are read by position, so the table's column order must match: 0 id, 1 name,
            // 2 color, 3 and 4 icons, 5 folder id, 6 text data, 7 key, and 8 and 9 the two flags.
            // Only columns 3, 4 and 5 are checked for DBNull.
            return new SourceGroup(
                record.GetInt32(0),
                record.GetString(1),
                record.GetInt32(2),
                record.IsDBNull(3) ? null : (byte[])record.GetValue(3),
                record.IsDBNull(4) ? null : (byte[])record.GetValue(4),
                record.IsDBNull(5) ? (int?)null : record.GetInt32(5),
                record.GetString(6),
                record.GetString(7),
                record.GetBoolean(8),
                record.GetBoolean(9));
        }
    }
}
