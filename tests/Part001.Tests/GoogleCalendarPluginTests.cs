/*
 * xUnit tests of the Google calendar timeline plug-in, answered from local JSON calendars rather
 * than from Google. xUnit builds a new instance per test. The constructor writes a temp folder
 * with client secrets and two calendars for account "ann", points the GOOGLE_CALENDAR_* variables
 * at it and builds the plug-in in a fresh container; Dispose deletes the folder. Fetch runs the
 * registered activity fetcher for a chosen user and set of calendars, while Editor and Continue
 * drive the timeline editor. The editor's background work is awaited by polling with SpinWait,
 * capped at 20 seconds so that a stuck step fails rather than hangs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Google.Apis.Calendar.v3.Data;
using HostStandIn;
using Xunit;

namespace Part001.Tests
{
    // One class, so the tests that set the calendar settings (process-wide) never run side by side.
    public class GoogleCalendarPluginTests : IDisposable
    {
        private const string Type = GoogleCalendarLoaderPlugin.TimelineTypeName;
        /// <summary>
        /// A GUID per instance keeps each test's folder apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "part001-" + Guid.NewGuid().ToString("N"));
        private readonly ServiceContainer container = new ServiceContainer();
        private readonly TimelineRegistry registry = new TimelineRegistry();

        public GoogleCalendarPluginTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "calendars", "ann"));
            Directory.CreateDirectory(Path.Combine(dir, "GoogleCalendar"));
            File.WriteAllText(Path.Combine(dir, "GoogleCalendar", "client_secrets.json"), "{'installed':{'client_id':'t','client_secret':'t'}}");
            // Calendar a holds a timed event from 22:00 on May 5 to 02:00 on May 6 and an all-day
            // event on May 8. Calendar b holds an all-day event that starts May 7 and ends May 10.
            File.WriteAllText(Path.Combine(dir, "calendars", "ann", "a.json"), "{'id':'a','summary':'Work','backgroundColor':'#102030','items':[" +
                "{'id':'1','summary':'Early','description':'d','location':'Room','start':{'dateTime':'2024-05-05T22:00:00'},'end':{'dateTime':'2024-05-06T02:00:00'}}," +
                "{'id':'2','summary':'Out','start':{'date':'2024-05-08'},'end':{'date':'2024-05-09'}}]}");
            File.WriteAllText(Path.Combine(dir, "calendars", "ann", "b.json"), "{'id':'b','summary':'Home','backgroundColor':'#ffffff','items':[" +
                "{'id':'3','summary':'Trip','start':{'date':'2024-05-07'},'end':{'date':'2024-05-10'}}]}");
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_FOLDER", Path.Combine(dir, "calendars"));
            // The account name matches the "ann" folder above; the refused sign-in test clears it.
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_ACCOUNT", "ann");
            registry.AddTo(container);
            container.RegisterInstance<ITranslator>(new Translator());
            // The data directory is the temp folder, where client_secrets.json was written.
            container.RegisterInstance(new PluginContext { DataDirectoryPath = dir });
            container.Build<GoogleCalendarLoaderPlugin>();
        }

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void Registers_timeline_type_entities_handler_source_editor_and_services()
        {
            var timeline = registry.TimelineFactories[Type]();
            Assert.Equal(Type, Assert.IsType<GoogleCalendarTimeline>(timeline).TypeName);
            // The timeline points at the very TimelineType instance the registry holds.
            Assert.Same(registry.TimelineTypes.Single(t => t.TypeName == Type), timeline.TimelineType);
            Assert.IsType<SingleGroupActivity>(registry.EntityFactories[Type]());
            Assert.IsType<GoogleCalendarActivityFetcher>(registry.ActivityFetchers[Type]);
            var source = registry.SourceTypes.Single();
            Assert.Equal(RecordingMode.RequiresConfiguration, source.RecordingMode);
            Assert.Equal(WebTopics.HelpAddGoogleTimeline, source.HelpTopic);
            // The editor factory makes a new view model per call, while the service below is one
            // shared instance.
            Assert.NotSame(registry.TimelineEditors[Type](), registry.TimelineEditors[Type]());
            Assert.Same(container.GetInstance<GoogleCalendarService>(), container.GetInstance<GoogleCalendarService>());
            Assert.True(container.IsRegistered<GoogleCalendarImporter>());
        }

        [Fact]
        public async Task Fetches_chosen_calendars_events_in_range_clamped_and_grouped()
        {
            // Signing u1 in first gives it a credential; a user that never signed in makes the
            // fetch throw, as the last assertion shows.
            await container.GetInstance<GoogleCalendarService>().GetUserCredentialAsync("u1", CancellationToken.None);
            // Fetch covers May 6 and 7. Early is cut to start at midnight on May 6, Out on May 8
            // is left out, and Trip, which starts May 7, is cut to end at midnight on May 8.
            var activities = Fetch("u1", "a", "b");
            Assert.Equal(new[] { "Early", "Trip" }, activities.Select(a => a.Name));
            Assert.Equal(new DateTime(2024, 5, 6), activities[0].StartLocalTime);
            Assert.Equal(new DateTime(2024, 5, 6, 2, 0, 0), activities[0].EndLocalTime);
            // Description and location are joined by a blank line, and the location gets the
            // prefix "Location: ".
            Assert.Equal("d\n\nLocation: Room", activities[0].Description);
            Assert.Equal(new DateTime(2024, 5, 8), activities[1].EndLocalTime);
            Assert.Equal(new[] { false, true }, activities.Select(a => a.IsFullDay));
            // The group's name and id are the calendar's summary and id; the colour "#102030"
            // becomes FF102030, with alpha FF added.
            Assert.Equal(new[] { "Work a FF102030", "Home b FFFFFFFF" }, activities.Select(a => $"{a.Group.Name} {a.Group.Id} {a.Group.Color:X8}"));
            Assert.Equal(new[] { "Trip" }, Fetch("u1", "b").Select(a => a.Name));
            Assert.ThrowsAny<Exception>(() => Fetch("never-signed-in", "a"));
        }

        [Fact]
        public void New_timeline_signs_in_lists_calendars_and_is_added_once_one_is_selected()
        {
            var page = Editor();
            page.OnViewLoaded(false);
            page.AuthorizeCommand.Execute(null);
            // SpinUntil returns false after 20000 ms, which fails the assertion.
            Assert.True(SpinWait.SpinUntil(() => page.ConnectionStatusVisible, 20000));
            Assert.Null(page.Error);
            Assert.True(page.ConnectionSuccessful);
            Assert.Equal(new[] { "a", "b" }, page.CalendarList.Select(c => c.Id));
            // Continue itself runs the rest on WPF's dispatcher, which is not there under Mono.
            Assert.ThrowsAny<Exception>(() => page.CanMoveToNextPage().GetAwaiter().GetResult());

            // With no calendar selected, ApplyChanges returns false and sets an
            // ApplicationException.
            Assert.False(Continue(page));
            Assert.IsType<ApplicationException>(page.Error);
            // Index 1 is calendar b, given the listing order a, b asserted above.
            page.CalendarList[1].IsSelected = true;
            Assert.True(Continue(page));
            var timeline = (GoogleCalendarTimeline)page.State.AddedTimelines.Single();
            Assert.Equal(new[] { "b" }, timeline.CalendarsIds);
            Assert.Equal(new[] { "Trip" }, Fetch(timeline.UserId, timeline.CalendarsIds).Select(a => a.Name));
        }

        [Fact]
        public async Task Existing_timeline_lists_its_users_calendars_preselected_with_authorize_disabled()
        {
            await container.GetInstance<GoogleCalendarService>().GetUserCredentialAsync("u2", CancellationToken.None);
            var timeline = (GoogleCalendarTimeline)registry.CreateTimeline(Type, GoogleCalendarTimeline.SchemaName);
            timeline.UserId = "u2";
            timeline.CalendarsIds = new[] { "a" };
            timeline.Name = "Mine";
            var page = Editor();
            page.State.Timeline = timeline;
            page.OnViewLoaded(false);
            // The wait ends when Authorize is disabled; the assertions below then expect the name
            // and the selection to be loaded.
            Assert.True(SpinWait.SpinUntil(() => !page.AuthorizeCommand.IsEnabled, 20000));
            Assert.Equal("Mine", page.TimelineName);
            // Only a, the timeline's saved calendar, is preselected.
            Assert.Equal(new[] { true, false }, page.CalendarList.Select(c => c.IsSelected));
            Assert.True(Continue(page));
            // An existing timeline is reported as updated, as the same object, and nothing is
            // added.
            Assert.Same(timeline, page.State.UpdatedTimelines.Single());
            Assert.Empty(page.State.AddedTimelines);

            // A user whose credential is gone: the listing's error is shown on the page.
            timeline.UserId = "revoked";
            page = Editor();
            page.State.Timeline = timeline;
            page.OnViewLoaded(false);
            Assert.True(SpinWait.SpinUntil(() => page.Error != null, 20000));
            Assert.IsType<InvalidOperationException>(page.Error);
            Assert.False(page.AuthorizeCommand.IsEnabled);
        }

        [Fact]
        public void Refused_sign_in_shows_an_error_and_adds_no_timeline()
        {
            // With no account set, the sign-in is refused.
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_ACCOUNT", null);
            var page = Editor();
            page.AuthorizeCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => page.ConnectionStatusVisible, 20000));
            // The sign-in's own error, not one from listing calendars without a credential.
            Assert.Contains("access_denied", page.Error?.Message);
            Assert.False(page.ConnectionSuccessful);
            Assert.False(Continue(page));
            Assert.Empty(page.State.AddedTimelines);
        }

        private AddGoogleCalendarTimelineViewModel Editor() => (AddGoogleCalendarTimelineViewModel)registry.TimelineEditors[Type]();

        // The step Continue hands to WPF's dispatcher.
        private static bool Continue(AddGoogleCalendarTimelineViewModel page) => (bool)typeof(AddGoogleCalendarTimelineViewModel)
            .GetMethod("ApplyChanges", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);

        private Activity[] Fetch(string userId, params string[] calendarIds)
        {
            var timeline = (GoogleCalendarTimeline)registry.CreateTimeline(Type, GoogleCalendarTimeline.SchemaName);
            timeline.UserId = userId;
            timeline.CalendarsIds = calendarIds;
            // Day numbers count whole days since 0001-01-01; day and day + 1 cover May 6 and May
            // 7.
            var day = (int)(new DateTime(2024, 5, 6).Ticks / TimeSpan.TicksPerDay);
            return registry.ActivityFetchers[Type].Enumerate(timeline, day, day + 1, null, false).ToArray();
        }
    }
}
