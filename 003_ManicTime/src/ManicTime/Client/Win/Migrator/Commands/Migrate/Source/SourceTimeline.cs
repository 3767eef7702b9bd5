/*
 * Immutable description of one timeline. Read maps a SourceDataReader row by column position into
 * the nine-argument constructor. A second constructor takes a different set of values but keeps
 * only the id and name. TableName gives the table name as a constant.
 */
using Finkit.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceTimeline
    {
        public SourceTimeline(int timelineId, string typeName, string displayName, int displayOrder, string genericTypeName, string sourceTypeName, string sourceAddress, int updateInterval, string textData)
        {
            TimelineId = timelineId;
            TypeName = typeName;
            DisplayName = displayName;
            DisplayOrder = displayOrder;
            GenericTypeName = genericTypeName;
            SourceTypeName = sourceTypeName;
            SourceAddress = sourceAddress;
            UpdateInterval = updateInterval;
            TextData = textData;
        }

        public int TimelineId { get; }

        public string TypeName { get; }

        public string DisplayName { get; }

        public int DisplayOrder { get; }

        public string GenericTypeName { get; }

        public string SourceTypeName { get; }

        public string SourceAddress { get; }

        public int UpdateInterval { get; }

        public string TextData { get; }

        public const string TableName = "Timelines";

        /// <summary>
        /// Only id and name are kept, and version, color, guid, lastEndTime and folderName are
        /// discarded. For example, (5, 2, "Apps", …) gives TimelineId 5 and DisplayName "Apps",
        /// with the other strings null and DisplayOrder and UpdateInterval 0.
        /// </summary>
        public SourceTimeline(int id, int version, string name, string color, string guid, string lastEndTime, string folderName)
            : this(id, null, name, 0, null, null, null, 0, null)
        {
        }

        /// <summary>
        /// One row of SELECT * FROM Timelines, columns in constructor order.
        /// </summary>
        public static SourceTimeline Read(SourceDataReader record)
        {
            // Positions 0 to 8 follow constructor order, with integers at 0, 3 and 7 and strings
            // everywhere else.
            return new SourceTimeline(record.GetInt32(0), record.GetString(1), record.GetString(2), record.GetInt32(3),
                record.GetString(4), record.GetString(5), record.GetString(6), record.GetInt32(7), record.GetString(8));
        }
    }
}
