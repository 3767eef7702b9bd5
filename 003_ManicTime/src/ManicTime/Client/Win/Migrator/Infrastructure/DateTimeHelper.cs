/*
 * Static extension helpers for DateTime and DateTimeOffset: picking the earlier or later time,
 * formatting ISO 8601 text and SQL Server CONVERT expressions, parsing JSON timestamps, and
 * finding calendar boundaries. The methods are independent of one another, apart from
 * GetDateDuration reusing GetMinTime and GetMaxTime and the non-nullable ToSqlString overloads
 * delegating to the nullable ones.
 */
using System;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
	public static class DateTimeHelper
	{
		/// <summary>
		/// FFFFFFF drops trailing zero fractional digits, and K writes the value's offset, such as
		/// +02:00.
		/// </summary>
		private const string IsoFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK";

		public static DateTime GetMinTime(DateTime time1, DateTime time2) => time1 < time2 ? time1 : time2;

		public static DateTime GetMaxTime(DateTime time1, DateTime time2) => time1 > time2 ? time1 : time2;

		/// <summary>
		/// The offset is the local time minus the UTC time: local 10:00 with UTC 08:00 gives
		/// +02:00. The constructor throws if the difference isn't whole minutes or exceeds 14
		/// hours.
		/// </summary>
		public static DateTimeOffset CreateDateTimeOffset(DateTime localTime, DateTime utcTime) => new DateTimeOffset(localTime, localTime - utcTime);

		[NotNull]
		public static string FormatIso8601([NotNull] this DateTimeOffset time) => time.ToString(IsoFormat, CultureInfo.InvariantCulture);

		[NotNull]
		public static string ToSqlString(this DateTime time) => ((DateTime?)time).ToSqlString();

		[NotNull]
		public static string ToSqlString(this DateTime? time)
		{
			if (!time.HasValue)
				throw new ArgumentException("Time un-set");

			// The fff format keeps milliseconds and drops finer ticks. SQL Server style 126 reads
			// this ISO 8601 text.
			return string.Format(CultureInfo.InvariantCulture, "CONVERT(DATETIME, '{0:yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff}', 126)", time);
		}

		[NotNull]
		public static string ToSqlString(this DateTimeOffset time) => ((DateTimeOffset?)time).ToSqlString();

		[NotNull]
		public static string ToSqlString(this DateTimeOffset? time)
		{
			if (!time.HasValue)
				throw new ArgumentException("Time un-set");

			// Only the wall-clock part is written; the offset is dropped.
			return string.Format(CultureInfo.InvariantCulture, "CONVERT(DATETIME, '{0:yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff}', 126)", time);
		}

		public static DateTime ParseJsonDateTime([NotNull] this string time)
		{
			DateTime result;
			// The exact pattern needs a trailing Z. Otherwise the general parse runs and throws on
			// unreadable text.
			if (DateTime.TryParseExact(time, "yyyy'-'MM'-'dd'T'HH':'mm':'ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out result))
				return result;

			return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
		}

		public static DateTimeOffset ParseJsonDateTimeOffset([NotNull] this string time)
		{
			DateTimeOffset result;
			if (DateTimeOffset.TryParseExact(time, "yyyy'-'MM'-'dd'T'HH':'mm':'ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out result))
				return result;

			return DateTimeOffset.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
		}

		/// <summary>
		///     Gets the duration of event that started in some date, but continue to next date
		/// </summary>
		public static TimeSpan GetDateDuration([NotNull] this DateTime date, [NotNull] DateTime startTime, [NotNull] DateTime endTime)
		{
			var dayStart = date.Date;
			var start = GetMaxTime(dayStart, startTime);
			// With the event running from 22:00 on the previous day to 03:00 on the given date,
			// start clamps to midnight and end stays 03:00, giving 3 hours. If the event misses
			// the day entirely, the result is zero or negative.
			return GetMinTime(dayStart.AddDays(1), endTime) - start;
		}

		public static System.Collections.Generic.IEnumerable<DateTime> GetDatesBetween(DateTime start, DateTime end, [NotNull] DayOfWeek[] daysOfWeek)
		{
			for (var day = start.Date; day <= end; day = day.AddDays(1))
			{
				// A null array yields every day.
				if (daysOfWeek == null || daysOfWeek.Contains(day.DayOfWeek))
					yield return day;
			}
		}

		public static DateTime GetWeekFirstDate(this DateTime date, DayOfWeek firstDayOfWeek)
		{
			if (date.DayOfWeek != firstDayOfWeek)
			{
				int days;
				// Example: with Monday first and a Sunday date, days is 7 - 1 = 6, so it steps
				// back six days.
				if (firstDayOfWeek <= date.DayOfWeek)
					days = date.DayOfWeek - firstDayOfWeek;
				else
					days = 7 - (firstDayOfWeek - date.DayOfWeek);
				date = date.AddDays(-days);
			}

			return date.Date;
		}

		public static DateTime GetMonthFirstDate(this DateTime date) => new DateTime(date.Year, date.Month, 1);

		/// <summary>
		/// The new DateTime has Unspecified kind, so the machine's local offset is used, not the
		/// input's offset.
		/// </summary>
		public static DateTimeOffset GetMonthFirstDate(this DateTimeOffset date) => new DateTimeOffset(new DateTime(date.Year, date.Month, 1));

		public static DateTime GetYearFirstDate(this DateTime date) => new DateTime(date.Year, 1, 1);
	}
}
