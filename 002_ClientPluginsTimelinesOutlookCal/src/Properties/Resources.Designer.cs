namespace ClientPlugins.Timelines.OutlookCalendar.Properties
{
    using System.Resources;

    /// <summary>Strongly typed access to Resources.resx.</summary>
    internal class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager =>
            resourceManager ?? (resourceManager = new ResourceManager("ClientPlugins.Timelines.OutlookCalendar.Properties.Resources", typeof(Resources).Assembly));

        /// <summary>The title a new timeline gets: "Outlook calendar".</summary>
        internal static string DefaultTimelineTitle => ResourceManager.GetString("DefaultTimelineTitle");
    }
}
