/*
 * Lists fifteen kinds of date range, from fixed periods and to-date spans to Custom and MaxRange.
 */
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public enum SourceDateRangeType
    {
        /// <summary>
        /// Values follow declaration order from 0 to 14, so inserting a member shifts every later
        /// number.
        /// </summary>
        Today,
        Week,
        Month,
        Year,
        WeekToDate,
        MonthToDate,
        YearToDate,
        PreviousWeek,
        PreviousMonth,
        PreviousYear,
        Last7Days,
        Last30Days,
        LastYear,
        Custom,
        MaxRange,
    }
}
