/*
 * Console walk-through of the calendar plug-in in a host-like container. The registry, translator
 * and plug-in context are placed in a ServiceContainer before Build creates the plug-in, whose
 * registrations then land in the TimelineRegistry. Both read paths are exercised: BeginLoad
 * answers through a callback, which is awaited with a ManualResetEvent, and Enumerate runs
 * synchronously over day numbers. Errors from either path are printed, not rethrown, so the exit
 * code is 2 only for bad arguments and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using HostStandIn;

namespace Examples
{
    /// <summary>
    /// 002, the calendar timeline plug-in: constructs it as the host does, prints what it registered,
    /// creates a timeline with two calendars through the registered factory, then loads the range
    /// FROM..TO (local times) through the registered day-view loader and the registered fetcher.
    /// </summary>
    public static class Example002
    {
        public static int Run(string[] args)
        {
            // Both times must parse; nothing checks that FROM comes before TO.
            if (args.Length != 2 || !TryParse(args[0], out var from) || !TryParse(args[1], out var to))
            {
                Console.Error.WriteLine("usage: Examples.exe 002 FROM TO   (local times, e.g. 2026-12-14 2026-12-15T12:00)");
                return 2;
            }

            var container = new ServiceContainer();
            var registry = new TimelineRegistry();
            registry.AddTo(container);
            container.RegisterInstance<ITranslator>(new Translator());
            container.RegisterInstance(new PluginContext { DataDirectoryPath = Environment.CurrentDirectory, CommonDataDirectoryPath = Environment.CurrentDirectory });
            container.Build<OutlookCalendarLoaderPlugin>();

            Console.WriteLine("Registered:");
            foreach (var type in registry.TimelineTypes)
                Console.WriteLine($"  timeline type {type.TypeName}, display name \"{type.DisplayName}\"");
            foreach (var name in registry.TimelineFactories.Keys)
                Console.WriteLine($"  timeline factory {name} -> {registry.TimelineFactories[name]().GetType().Name}");
            foreach (var name in registry.EntityFactories.Keys)
                Console.WriteLine($"  entity factory {name} -> {registry.EntityFactories[name]().GetType().Name}");
            foreach (var name in registry.DayViewLoaders.Keys)
                Console.WriteLine($"  day-view loader {name} -> {registry.DayViewLoaders[name].GetType().Name}");
            foreach (var name in registry.TimelineEditors.Keys)
                Console.WriteLine($"  timeline editor {name} -> {registry.TimelineEditors[name]().GetType().Name}");
            foreach (var source in registry.SourceTypes)
                Console.WriteLine($"  source {source.Name} \"{source.DisplayName}\" ({source.Category}), help {source.HelpTopic}, " +
                                  $"line text {string.Join(", ", source.LineTexts)}, link \"{source.GetLink()}\"");
            foreach (var name in registry.ActivityFetchers.Keys)
                Console.WriteLine($"  activity fetcher {name} -> {registry.ActivityFetchers[name].GetType().Name}");

            // The factory's result is cast, so this throws if the type name maps to another
            // timeline class.
            var timeline = (OutlookCalendarTimeline)registry.CreateTimeline(OutlookCalendarLoaderPlugin.TimelineTypeName, null);
            timeline.Title = "Calendars";
            timeline.OutlookCalendars = new List<OutlookCalendar>
            {
                new OutlookCalendar { Name = "Mailbox/Calendar", Color = unchecked((int)0xFF0072C6) },
                new OutlookCalendar { Name = "Mailbox/Calendar/Team", OutlookCalendarId = "team-folder-id", Color = unchecked((int)0xFF4EAA44) }
            };
            Console.WriteLine($"Timeline \"{timeline.DisplayName}\" ({timeline.TypeName}) with calendars " +
                              string.Join(", ", timeline.OutlookCalendars.Select(c => c.Name)));

            Console.WriteLine($"Day view {from:s} .. {to:s}:");
            var done = new ManualResetEvent(false);
            // One timeline, paired with null as its value.
            registry.DayViewLoaders[OutlookCalendarLoaderPlugin.TimelineTypeName].BeginLoad(
                new Dictionary<Timeline, object> { { timeline, null } }, from, to, (results, error) =>
                {
                    // A result's value may be null; Print then lists nothing and shows only the
                    // error.
                    foreach (var result in results)
                        Print(result.Key, result.Value?.Activities, error);
                    done.Set();
                });
            // Blocks, with no timeout, until the callback calls Set.
            done.WaitOne();

            // Dividing ticks by TicksPerDay truncates to whole days, so TO 2026-12-15T12:00 gives
            // the same day number as midnight on 2026-12-15.
            int firstDay = (int)(from.Ticks / TimeSpan.TicksPerDay), lastDay = (int)(to.Ticks / TimeSpan.TicksPerDay);
            Console.WriteLine($"Fetch days {firstDay} .. {lastDay} (days since 0001-01-01):");
            var activities = new List<Activity>();
            try
            {
                // AddRange adds items as they are enumerated, so if enumeration throws, the items
                // already fetched are still printed with the error.
                activities.AddRange(registry.ActivityFetchers[OutlookCalendarLoaderPlugin.TimelineTypeName].Enumerate(timeline, firstDay, lastDay, null, false));
                Print(timeline, activities, null);
            }
            catch (Exception ex)
            {
                Print(timeline, activities, ex);
            }
            return 0;
        }

        /// <summary>
        /// Text without an offset is read as local time; InvariantCulture keeps the parse
        /// independent of the machine's settings.
        /// </summary>
        private static bool TryParse(string text, out DateTime time) =>
            DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out time);

        private static void Print(Timeline timeline, IEnumerable<Activity> activities, Exception error)
        {
            foreach (var activity in activities ?? Enumerable.Empty<Activity>())
                Console.WriteLine($"  {timeline.DisplayName}: {activity.StartLocalTime:s} - {activity.EndLocalTime:s} {activity.Name} [{activity.Group?.Name}]");
            if (error != null)
                Console.WriteLine($"  {timeline.DisplayName}: error {error.GetType().Name}: {error.Message}\n    {error.StackTrace?.Split('\n')[0].Split('(')[0].Trim()}");
        }
    }
}
