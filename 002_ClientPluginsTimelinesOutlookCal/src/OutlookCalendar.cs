using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// OutlookCalendar holds the name, color and id of one calendar in Outlook.
    /// </summary>
    public class OutlookCalendar
    {
        public string Name { get; set; }
        /// <summary>
        /// Color is kept as the raw integer value of the calendar color.
        /// </summary>
        public int Color { get; set; }
        public string OutlookCalendarId { get; set; }

        /// <summary>The calendar's folder path is its name.</summary>
        public string Path { get => Name; set => Name = value; }
        public string CalendarId { get => OutlookCalendarId; set => OutlookCalendarId = value; }
    }

    /// <summary>
    /// OutlookCalendarTimeline is the timeline that can collect activity information from an external Outlook calendar. 
    /// </summary>
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            // A missing stored list is replaced by an empty one and written back, so callers never
            // get null and can add to the result directly.
            get => GetPropertyValueOrDefault<List<OutlookCalendar>>("ManicTime/OutlookCalendarTimeline/OutlookCalendars")
                   ?? (OutlookCalendars = new List<OutlookCalendar>());
            set => SetValue("ManicTime/OutlookCalendarTimeline/OutlookCalendars", value);
        }

        public bool UseCategories
        {
            // When no value is stored, categories default to on and that default is saved with the
            // timeline.
            get => GetPropertyValueOrDefault<bool?>("ManicTime/OutlookCalendarTimeline/UseCategories")
                   ?? (UseCategories = true);
            set => SetValue("ManicTime/OutlookCalendarTimeline/UseCategories", value);
        }

        /// <summary>Kept in whole minutes beside the other settings; one hour when none is stored.</summary>
        private const string UpdateIntervalKey = OutlookCalendarLoaderPlugin.TimelineTypeName + "Timeline/UpdateInterval";

        public List<OutlookCalendar> GetCalendars() => OutlookCalendars;

        public TimeSpan GetUpdateInterval() => TimeSpan.FromMinutes(GetPropertyValueOrDefault<int?>(UpdateIntervalKey) ?? 60);

        public void SetUpdateInterval(TimeSpan interval) => SetValue(UpdateIntervalKey, (int)interval.TotalMinutes);

        /// <summary>
        /// Constructs a OutlookCalendarTimeline object.
        /// </summary>
        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
