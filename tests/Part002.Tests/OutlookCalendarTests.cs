/*
 * Exercises the calendar timeline plug-in against an in-memory host. The constructor builds the
 * loader plug-in into a service container that shares one TimelineRegistry and one Translator with
 * the tests, so every test reads the registrations the plug-in made. NewTimeline creates timelines
 * through the registry's own factory. The tests then drive the day-view loader, the activity
 * fetcher, the group mapping and the editing wizard. In this setup every path that reaches
 * OutlookCalendarImporter.GetEvents throws, so the tests check where that failure surfaces, by its
 * stack trace, rather than any imported events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using HostStandIn;
using Xunit;

namespace Part002.Tests
{
    public class OutlookCalendarTests
    {
        /// <summary>
        /// Key for every registry dictionary the plug-in fills; all lookups below index with it.
        /// </summary>
        private const string Type = OutlookCalendarLoaderPlugin.TimelineTypeName;
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own registry and
        /// translator and no registration carries over between tests.
        /// </summary>
        private readonly TimelineRegistry registry = new TimelineRegistry();
        private readonly Translator translator = new Translator();

        public OutlookCalendarTests()
        {
            // The registry and translator go into the container before Build, so the plug-in can
            // resolve them when it is built and register its types into this registry.
            var container = new ServiceContainer();
            registry.AddTo(container);
            container.RegisterInstance<ITranslator>(translator);
            container.RegisterInstance(new PluginContext());
            container.Build<OutlookCalendarLoaderPlugin>();
        }

        /// <summary>
        /// Creates the timeline through the registry factory as the host would, then gives each
        /// path a calendar with color 5; the wizard test relies on that 5 surviving for a path it
        /// keeps.
        /// </summary>
        private OutlookCalendarTimeline NewTimeline(params string[] calendarPaths)
        {
            var timeline = (OutlookCalendarTimeline)registry.CreateTimeline(Type, null);
            timeline.OutlookCalendars = calendarPaths.Select(p => new OutlookCalendar { Path = p, Color = 5 }).ToList();
            return timeline;
        }

        [Fact]
        public void Registers_everything_under_its_type_name()
        {
            // The translator answers a key with no text by the key itself; give that key a text.
            var timelineType = registry.TimelineTypes.Single(t => t.TypeName == Type);
            // DisplayName is read again after the text is set, so the assertion passes only if it
            // goes through the translator on each read.
            translator.Texts[timelineType.DisplayName] = "Calendar";
            Assert.Equal("Calendar", timelineType.DisplayName);
            Assert.IsType<OutlookCalendarTimeline>(registry.TimelineFactories[Type]());
            Assert.IsType<SingleGroupActivity>(registry.EntityFactories[Type]());
            Assert.IsType<OutlookCalendarDayViewLoader>(registry.DayViewLoaders[Type]);
            Assert.IsType<OutlookCalendarActivityFetcher>(registry.ActivityFetchers[Type]);
            var editor = registry.TimelineEditors[Type];
            // Two calls to the editor factory must give different wizard instances, so one edit
            // session's state never reaches the next.
            Assert.NotSame(Assert.IsType<AddOutlookCalendarSourceTimelineViewModel>(editor()), editor());
            var source = registry.SourceTypes.Single(s => s.Name == Type);
            // The source type reuses the translated display name, and GetLink returns a key with
            // no text set, which the translator answers with the key itself.
            Assert.Equal(("Calendar", WebTopics.HelpAddOutlookTimeline, "SourceInfo.OutlookCalendar", "SourceInfo.WindowsOnly"),
                (source.DisplayName, source.HelpTopic, source.LineTexts.Single(), source.GetLink()));
        }

        [Fact]
        public void Day_view_loader_reports_each_timelines_failure_and_goes_on()
        {
            var first = NewTimeline("Mailbox/Calendar");
            var second = NewTimeline("Mailbox/Team");
            var reports = new List<(Timeline, DayViewLoadResult, Exception)>();
            // Two timelines, so the countdown needs two callbacks: the loader must call back once
            // per timeline even when each one fails.
            var done = new CountdownEvent(2);
            registry.DayViewLoaders[Type].BeginLoad(new Dictionary<Timeline, object> { { first, null }, { second, null } },
                DateTime.Today, DateTime.Today.AddDays(1), (results, error) =>
                {
                    // The callback may run on another thread, hence the lock; each result is
                    // paired with the error passed in that same call.
                    lock (reports) reports.AddRange(results.Select(r => (r.Key, r.Value, error)));
                    done.Signal();
                });
            // The ten-second bound makes a loader that stops after the first failure fail the test
            // instead of hanging it.
            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            // Results must arrive in the order the timelines were given.
            Assert.Equal(new Timeline[] { first, second }, reports.Select(r => r.Item1));
            // Neither timeline gets a result, and the error each one carries was thrown from
            // GetEvents.
            Assert.All(reports, r => { Assert.Null(r.Item2); Assert.Contains("OutlookCalendarImporter.GetEvents", r.Item3.StackTrace); });
        }

        [Fact]
        public void Fetcher_walks_the_days_into_the_importer()
        {
            var fetcher = registry.ActivityFetchers[Type];
            var timeline = NewTimeline("Mailbox/Calendar");
            // Day numbers count whole days of DateTime ticks, the unit Enumerate takes; for
            // example, the ticks of one day plus five hours give 1.
            int today = (int)(DateTime.Today.Ticks / TimeSpan.TicksPerDay);
            // An end day before the start day yields nothing and never reaches the importer.
            Assert.Empty(fetcher.Enumerate(timeline, today, today - 1, null, false));
            // ToList enumerates the one-day range, so the call reaches the importer, and the
            // exception is recorded instead of failing the test.
            var error = Record.Exception(() => fetcher.Enumerate(timeline, today, today, null, false).ToList());
            Assert.Contains("OutlookCalendarImporter.GetEvents", error.StackTrace);
        }

        [Fact]
        public void Groups_by_first_category_else_the_calendars_default()
        {
            var groups = new OutlookGroups();
            // Before a default group is set, an unknown category has nothing to fall back on and
            // throws.
            Assert.Throws<InvalidOperationException>(() => groups.GetGroup("Work"));
            var work = new Group { Name = "Work" };
            groups.Add(work);
            var firstDefault = new Group();
            // Setting a second default replaces the first and removes it from the collection, so
            // only one default is held at a time.
            groups.SetDefaultGroup(firstDefault);
            var calendarDefault = new Group();
            groups.SetDefaultGroup(calendarDefault);
            Assert.DoesNotContain(firstDefault, groups);
            // Only the first comma-separated category counts, with surrounding spaces trimmed: "
            // Work , Home" gives Work.
            Assert.Same(work, groups.GetGroup(" Work , Home"));
            // "Home, Work" starts with Home, which no group has, so the calendar default wins even
            // though a Work group exists.
            Assert.Same(calendarDefault, groups.GetGroup("Home, Work"));
            Assert.Same(calendarDefault, groups.GetGroup(""));
            // Color index 0 maps to a fixed int, while a negative index is rejected with
            // ArgumentException.
            Assert.Equal(unchecked((int)0xFFF1483B), OutlookGroups.MapOutlookColorToColor(0));
            Assert.Throws<ArgumentException>(() => OutlookGroups.MapOutlookColorToColor(-1));
        }

        // Continue runs ValidateAndConfigure on WPF's dispatcher, which does not run here; the test
        // calls the step the dispatcher would run.
        private static bool Continue(AddOutlookCalendarSourceTimelineViewModel wizard) =>
            (bool)typeof(AddOutlookCalendarSourceTimelineViewModel)
                .GetMethod("ValidateAndConfigure", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(wizard, null);

        /// <summary>
        /// Builds one wizard row for a folder; IsSelected decides whether Continue turns the row
        /// into a calendar of the timeline.
        /// </summary>
        private static OutlookCalendarModelItem Item(string path, string id, bool selected) =>
            new OutlookCalendarModelItem { Folder = new OutlookCalendarFolder { Path = path, Id = id }, IsSelected = selected };

        [Fact]
        public void Wizard_configures_the_edited_timeline_and_keeps_it_out_when_the_test_load_fails()
        {
            var timeline = NewTimeline("Mailbox/Calendar");
            var wizard = (AddOutlookCalendarSourceTimelineViewModel)registry.TimelineEditors[Type]();
            // Setting ExistingTimeline makes the wizard edit this timeline instead of creating a
            // new one.
            wizard.WizardState.ExistingTimeline = timeline;
            wizard.OutlookCalendars = new List<OutlookCalendarModelItem>
                { Item("Mailbox/Calendar", "a", true), Item("Mailbox/Team", "b", true), Item("Mailbox/Other", "c", false) };
            // Interval text that is not a number leaves the timeline at one minute, as asserted
            // below.
            wizard.UpdateInterval = "soon";
            wizard.UseCategories = false;

            // Continue returns false because the test load throws from GetEvents, yet the
            // configuration below was already written into the timeline.
            Assert.False(Continue(wizard));
            // Only selected rows become calendars. The kept path keeps its color 5 and takes the
            // folder id "a", while the newly added path gets the fixed default color shown.
            Assert.Equal(new[] { ("Mailbox/Calendar", "a", 5), ("Mailbox/Team", "b", unchecked((int)0xFF0072C6)) },
                timeline.OutlookCalendars.Select(c => (c.Path, c.OutlookCalendarId, c.Color)));
            Assert.Equal((TimeSpan.FromMinutes(1), false), (timeline.GetUpdateInterval(), timeline.UseCategories));
            Assert.Contains("OutlookCalendarImporter.GetEvents", wizard.Error.StackTrace);
            Assert.True(wizard.ConnectionStatusVisible);
            // The failed test load keeps the edited timeline out of UpdatedTimelines.
            Assert.Empty(wizard.WizardState.UpdatedTimelines);
        }

        [Fact]
        public void Wizard_creates_a_registered_timeline_only_with_a_selection()
        {
            var wizard = (AddOutlookCalendarSourceTimelineViewModel)registry.TimelineEditors[Type]();
            wizard.OutlookCalendars = new List<OutlookCalendarModelItem> { Item("Mailbox/Calendar", "a", false) };
            // With nothing selected, Continue stops before any load: it returns false and sets no
            // error.
            Assert.False(Continue(wizard));
            Assert.Null(wizard.Error);

            wizard.OutlookCalendars[0].IsSelected = true;
            // Once a row is selected the wizard attempts a load, which throws, and no created
            // timeline is recorded.
            Assert.False(Continue(wizard));
            Assert.Contains("OutlookCalendarImporter.GetEvents", wizard.Error.StackTrace);
            Assert.Empty(wizard.WizardState.CreatedTimelines);
        }
    }
}
