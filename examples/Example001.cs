using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using HostStandIn;

namespace Examples
{
    /// <summary>
    /// The host's part for 001: builds the plug-in, signs a new timeline's user in through the
    /// registered editor, and prints the activities the registered handler fetches from up to two of
    /// its calendars for the days FROM..TO (yyyy-mm-dd, both included). The calendars come from
    /// GOOGLE_CALENDAR_FOLDER, the signed-in account from GOOGLE_CALENDAR_ACCOUNT.
    /// </summary>
    public static class Example001
    {
        public static int Run(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Examples.exe 001 FROM TO   (days as yyyy-mm-dd)");
                return 2;
            }

            // The plug-in's data directory, with the OAuth client secrets file the operator supplies
            // (the sign-in stand-in checks nothing in it).
            var dataDirectory = Path.Combine(Path.GetTempPath(), "example001");
            if (Directory.Exists(dataDirectory))
                Directory.Delete(dataDirectory, true);
            Directory.CreateDirectory(Path.Combine(dataDirectory, "GoogleCalendar"));
            File.WriteAllText(Path.Combine(dataDirectory, "GoogleCalendar", "client_secrets.json"),
                "{\"installed\":{\"client_id\":\"example\",\"client_secret\":\"example\"}}");

            var container = new ServiceContainer();
            var registry = new TimelineRegistry();
            registry.AddTo(container);
            container.RegisterInstance<ITranslator>(new Translator());
            container.RegisterInstance(new PluginContext { DataDirectoryPath = dataDirectory });
            container.Build<GoogleCalendarLoaderPlugin>();

            var type = GoogleCalendarLoaderPlugin.TimelineTypeName;
            var source = registry.SourceTypes.Single();
            Console.WriteLine("registered: timeline type {10}, timeline factory {0}, entity factory {1} ({2}), handler {3}, source type {4} ({5}, help {6}), editor {7}, services {8} {9}",
                registry.TimelineFactories.ContainsKey(type), registry.EntityFactories.ContainsKey(type),
                registry.EntityFactories[type]().GetType().Name, registry.ActivityFetchers[type].GetType().Name,
                source.Name, source.RecordingMode, source.HelpTopic, registry.TimelineEditors.ContainsKey(type),
                container.IsRegistered<GoogleCalendarService>() ? "GoogleCalendarService" : "-",
                container.IsRegistered<GoogleCalendarImporter>() ? "GoogleCalendarImporter" : "-", registry.TimelineTypes.Any(t => t.TypeName == type));

            // A new timeline: the editor page shows, then the user presses Authorize.
            var page = (AddGoogleCalendarTimelineViewModel)registry.TimelineEditors[type]();
            var authorized = new ManualResetEventSlim();
            page.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(page.ConnectionStatusVisible) && page.ConnectionStatusVisible)
                    authorized.Set();
            };
            page.OnViewLoaded(false);
            page.AuthorizeCommand.Execute(null);
            authorized.Wait();
            Console.WriteLine("authorize: connected {0}, error {1}", page.ConnectionSuccessful, page.Error?.Message ?? "none");
            foreach (var calendar in page.CalendarList ?? new GoogleCalendarListItem[0])
                Console.WriteLine("  calendar {0}", calendar.Id);
            if (page.CalendarList == null || page.CalendarList.Length == 0)
            {
                Console.WriteLine("no calendar: the signed-in account has none");
                return 1;
            }

            // Continue saves the timeline through WPF's dispatcher, which cannot run here.
            try
            {
                page.CanMoveToNextPage().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Console.WriteLine("continue: stops at WPF's dispatcher ({0}: {1})", ex.GetType().Name, ex.Message);
            }

            // What Continue would have saved: a timeline for the page's user and up to two of its calendars.
            var userId = (string)typeof(AddGoogleCalendarTimelineViewModel)
                .GetField("userId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            var timeline = (GoogleCalendarTimeline)registry.CreateTimeline(type, GoogleCalendarTimeline.SchemaName);
            timeline.UserId = userId;
            timeline.CalendarsIds = page.CalendarList.Take(2).Select(c => c.Id).ToArray();

            var from = DateTime.Parse(args[0]);
            var to = DateTime.Parse(args[1]);
            var activities = registry.ActivityFetchers[type].Enumerate(timeline,
                (int)(from.Ticks / TimeSpan.TicksPerDay), (int)(to.Ticks / TimeSpan.TicksPerDay), null, false).ToList();
            Console.WriteLine("activities {0:yyyy-MM-dd}..{1:yyyy-MM-dd}: {2}", from, to, activities.Count);
            foreach (var activity in activities)
                Console.WriteLine("  [{0} {1} #{2:X8}] {3:yyyy-MM-dd HH:mm} - {4:yyyy-MM-dd HH:mm} full-day {5}: {6} | {7}",
                    activity.Group.Name, activity.Group.Id, activity.Group.Color, activity.StartLocalTime, activity.EndLocalTime,
                    activity.IsFullDay, activity.Name, (activity.Description ?? "").Replace("\n", "\\n"));
            return 0;
        }
    }
}
