using System;
using System.Globalization;
using System.Linq;
using Finkit.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Immutable group list record. GroupIds is the array passed in, kept as is, so edits to that
    /// array show through.
    /// </summary>
    public class SourceGroupList
    {
        public SourceGroupList(int groupListId, bool deleteWhenNotUsed, int? color, int[] groupIds)
        {
            GroupListId = groupListId;
            DeleteWhenNotUsed = deleteWhenNotUsed;
            Color = color;
            GroupIds = groupIds;
        }

        public int GroupListId { get; }

        public bool DeleteWhenNotUsed { get; }

        /// <summary>
        /// Nullable, unlike the int Color on groups and folders, so a list may carry no color at
        /// all.
        /// </summary>
        public int? Color { get; }

        public int[] GroupIds { get; }

        /// <summary>
        /// One row of SELECT * FROM GroupLists: the list's id and its key, which is the ids of its
        /// groups joined by commas.
        /// </summary>
        public static SourceGroupList Read(SourceDataReader record)
        {
            var groupIds = (record.GetString(1) ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => int.Parse(id.Trim(), CultureInfo.InvariantCulture))
                .ToArray();
            return new SourceGroupList(record.GetInt32(0), false, null, groupIds);
        }
    }
}
