namespace ClientPlugins.Timelines.OutlookCalendar
{
    using System;

    public partial class OutlookCalendarActivityFetcher
    {
        /// <summary>The host's day number: whole days since 0001-01-01, as local midnight.</summary>
        private static DateTime FromDayNumber(int day) => new DateTime(day * TimeSpan.TicksPerDay, DateTimeKind.Local);
    }

    public partial class OutlookCalendarDayViewLoader
    {
        private static void LogError(Exception ex) => ErrorLogger.Log(ex);
    }

    public static partial class OutlookCalendarImporter
    {
        /// <summary>Activity times are local times to the whole second.</summary>
        private static DateTime ConvertToManicTimeDateTime(DateTime time) =>
            new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Local);
    }
}
