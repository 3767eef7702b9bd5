using System;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines.ChangeLogs;

internal static class SourceGroupExtensions
{
    /// <summary>
    /// A group that the source keeps only while it is used counts as inactive.
    /// </summary>
    public static bool IsActive(this SourceGroup group) => !group.DeleteWhenNotUsed;
}

/// <summary>
/// Widens the stored change log's sequence range by the migrated changes: a first position is kept
/// when the log already has one, the last one moves to the newest change.
/// </summary>
internal static class SequenceRangeMerger
{
    public static ChangeLog Merge(ChangeLog changeLog, RandomSequence firstSequence, RandomSequence lastSequence, object unused)
    {
        return new ChangeLog
        {
            Key = changeLog.Key,
            FirstSequence = changeLog.FirstSequence ?? firstSequence,
            LastSequence = lastSequence ?? changeLog.LastSequence,
            LastChangeId = changeLog.LastChangeId
        };
    }
}

internal static class LastChangeIdMerger
{
    public static ChangeLog Merge(ChangeLog changeLog, int maxChangeId)
    {
        changeLog.LastChangeId = Math.Max(changeLog.LastChangeId, maxChangeId);
        return changeLog;
    }
}

internal static class SqlChangeLogFactory
{
    public static SqlChangeLog Create(ChangeLog changeLog, int id)
    {
        return new SqlChangeLog { Id = id, Key = changeLog.Key, FirstSequence = changeLog.FirstSequence, LastSequence = changeLog.LastSequence, LastChangeId = changeLog.LastChangeId };
    }
}
