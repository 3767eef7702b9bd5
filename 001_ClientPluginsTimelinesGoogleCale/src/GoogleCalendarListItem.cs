namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>One of the user's calendars as the wizard lists it.</summary>
    public class GoogleCalendarListItem
    {
        public string Id { get; set; }
        public bool IsSelected { get; set; }
    }
}
