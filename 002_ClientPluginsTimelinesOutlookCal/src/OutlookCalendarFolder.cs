/*
 * Holds an Outlook calendar folder's name and id, with Path reading and writing the same value as
 * Name.
 */
namespace ClientPlugins.Timelines.OutlookCalendar {
    using System.Windows.Controls.Primitives;
    using System.Xml.Serialization;
    
    using Finkit.ManicTime.Client;
    using Finkit.ManicTime.Shared.Plugins;

    public class OutlookCalendarFolder
    {
        public string Name { get; set; }

        public string Id { get; set; }

        /// <summary>The folder's "/"-separated path is its name.</summary>
        public string Path { get => Name; set => Name = value; }
    }
}
