/*
 * Backs a single-page timeline wizard step that lists the Outlook calendar folders, lets the user
 * pick some, and builds or updates an OutlookCalendarTimeline from those choices. OnViewLoaded
 * fills the selectable list from OutlookCalendarImporter. When the wizard state carries an
 * existing timeline, it also preselects that timeline's calendars and copies its title, interval
 * and category flag. CanMoveToNextPage runs ValidateAndConfigure on the UI dispatcher, which
 * normalizes the interval text and then calls ConfigureTimeline. ConfigureTimeline maps the
 * selected items to OutlookCalendar objects, writes the settings onto the timeline, imports one
 * day of events, and records the timeline as created or updated in the shared wizard state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private string updateInterval;
        private string title;
        private List<OutlookCalendarModelItem> outlookCalendars;
        private bool connectionStatusVisible;
        private Exception error;
        private bool useCategories;
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;

        public string UpdateInterval
        {
            get => updateInterval;
            set
            {
                if (updateInterval == value)
                    return;

                updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title == value)
                    return;

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get => outlookCalendars;
            set
            {
                if (outlookCalendars == value)
                    return;

                outlookCalendars = value;
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value)
                    return;

                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get => error;
            set
            {
                if (error == value)
                    return;

                error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// Derived only from OutlookCalendars and raises no change notification of its own, so
        /// OnViewLoaded raises it after replacing the list; a null list gives null &gt; 1, which is
        /// false.
        /// </summary>
        public bool MultipleCalendars
        {
            get
            {
                return OutlookCalendars?.Count() > 1;
            }

        }

        public bool UseCategories
        {
            get => useCategories;
            set
            {
                if (useCategories == value)
                    return;

                useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;

            this.DisplayName = Properties.Resources.DefaultTimelineTitle;
            Title = Properties.Resources.DefaultTimelineTitle;
            // The interval is kept as text in minutes for binding and is parsed to an integer only
            // in ConfigureTimeline.
            UpdateInterval = "1";
            this.HelpTopic = WebTopics.HelpAddOutlookTimeline;
            this.UseCategories = true;
        }


        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            var calendars = OutlookCalendarImporter.GetAllCalendarFolders();
            this.OutlookCalendars = calendars.Select(c => new OutlookCalendarModelItem { Folder = c }).ToList();

            // With exactly one folder, that folder is preselected so the user need not tick it.
            if (this.OutlookCalendars.Count() == 1)
            {
                var calendar = this.OutlookCalendars.ElementAt(0);
                calendar.IsSelected = true;
            }

            if (this.WizardState.ExistingTimeline != null)
            {
                var existingTimeline = (OutlookCalendarTimeline)this.WizardState.ExistingTimeline;
                // Matching is by folder Path against the saved calendars; it runs after the
                // single-folder preselection, so that folder stays selected even if the timeline
                // does not hold it.
                this.OutlookCalendars.Where(IsInExistingTimeline).Each(c => c.IsSelected = true);
                this.Title = string.IsNullOrWhiteSpace(existingTimeline.Title) ? Properties.Resources.DefaultTimelineTitle : existingTimeline.Title;
                this.UpdateInterval = existingTimeline.GetUpdateInterval().TotalMinutes.ToString();
                this.UseCategories = existingTimeline.UseCategories;
            }

            // Raised explicitly because the list was replaced and MultipleCalendars has no setter
            // to notify.
            OnPropertyChanged(nameof(MultipleCalendars));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Task.Run leaves the caller's thread, then Dispatcher.Invoke marshals back to the UI
            // thread, where the bound properties are set; the task's result is
            // ValidateAndConfigure's return value.
            return Task.Run(() => Application.Current.Dispatcher.Invoke<bool>(this.ValidateAndConfigure));
        }

        /// <summary>
        /// Reuses the color saved for the same Path in the existing timeline, so editing keeps
        /// colors; a new timeline or a newly added folder gets RGB (0, 114, 198). SingleOrDefault
        /// throws if two saved calendars share a path, and ConfigureTimeline's catch stores that in
        /// Error.
        /// </summary>
        private int GetCalendarColor(string path)
        {
            if (this.WizardState.ExistingTimeline != null)
            {
                OutlookCalendar existingCalendar = ((OutlookCalendarTimeline)this.WizardState.ExistingTimeline)
                    .GetCalendars()
                    .SingleOrDefault(calendar => calendar.Path == path);

                if (existingCalendar != null)
                    return existingCalendar.Color;
            }

            return ColorFactory.FromRgb(0, 114, 198);
        }

        private bool ConfigureTimeline()
        {
            try
            {
                var selectedCalendars = this.OutlookCalendars.Where(c => c.IsSelected).Select(ToCalendar).ToList();
                // An empty selection returns false without setting Error, so the caller shows the
                // connection status with no exception attached.
                if (selectedCalendars.Count() == 0)
                    return false;

                OutlookCalendarTimeline timeline;
                if (this.WizardState.ExistingTimeline == null)
                {
                    // New timelines are created through the factory by type name and tagged with
                    // the plugin identifier; an existing one is edited in place.
                    timeline = (OutlookCalendarTimeline)this.timelineFactory.Create(OutlookCalendarLoaderPlugin.TimelineTypeName, "ClientPlugins.Timelines.OutlookCalendar");
                    timeline.SetPlugin("ClientPlugins.Timelines.OutlookCalendar");
                }
                else
                {
                    timeline = (OutlookCalendarTimeline)this.WizardState.ExistingTimeline;
                }

                timeline.Title = string.IsNullOrWhiteSpace(this.Title) ? Properties.Resources.DefaultTimelineTitle : this.Title;
                // Reached only through ValidateAndConfigure, so the text already parses: "15", for
                // example, gives a 15-minute interval. The 60-minute fallback covers blank text.
                timeline.SetUpdateInterval(TimeSpan.FromMinutes(string.IsNullOrWhiteSpace(this.UpdateInterval) ? 60 : int.Parse(this.UpdateInterval)));
                timeline.OutlookCalendars = selectedCalendars;
                timeline.UseCategories = this.UseCategories;
                timeline.Description = "";

                // Imports events from now to one day ahead, creating groups and activities through
                // the entity factory bound to this timeline; any exception lands in the catch
                // below.
                OutlookCalendarImporter.GetEvents(
                    selectedCalendars,
                    this.UseCategories,
                    () => this.timelineEntityFactory.Create<Group>(timeline), 
                    () => this.timelineEntityFactory.Create<Activity>(timeline),
                    Clock.Now().DateTime, (Clock.Now() + TimeSpan.FromDays(1)).DateTime);

                // Registration happens only after a successful import, so a failed attempt leaves
                // the wizard state's created and updated lists unchanged.
                if (this.WizardState.ExistingTimeline == null)
                    this.WizardState.CreatedTimelines.Add(timeline);
                else
                    this.WizardState.UpdatedTimelines.Add(timeline);
            }
            catch (Exception e)
            {
                // The exception is exposed for binding, and false is returned to
                // CanMoveToNextPage.
                this.Error = e;
                return false;
            }

            return true;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // This is the only page: there is no next page, and IsLastPage is true.
            return null;
        }

        public override bool IsLastPage => true;

        private bool IsInExistingTimeline(OutlookCalendarModelItem item)
        {
            // The cast assumes ExistingTimeline is an OutlookCalendarTimeline; the method is
            // called only when that timeline is non-null.
            return ((OutlookCalendarTimeline)this.WizardState.ExistingTimeline)
                .GetCalendars()
                .Any(calendar => calendar.Path == item.Folder.Path);
        }

        private bool ValidateAndConfigure()
        {
            int minutes;
            // Blank or non-integer text, for example "abc", is reset to "1" minute before
            // configuring, which keeps int.Parse in ConfigureTimeline from failing.
            if (string.IsNullOrWhiteSpace(this.UpdateInterval) || !int.TryParse(this.UpdateInterval, out minutes))
                this.UpdateInterval = "1";

            if (this.ConfigureTimeline())
                return true;

            // Shown on any ConfigureTimeline failure, including an empty selection.
            this.ConnectionStatusVisible = true;
            return false;
        }

        private OutlookCalendar ToCalendar(OutlookCalendarModelItem item)
        {
            // The color is looked up by Path, so an edited calendar keeps its previous color.
            return new OutlookCalendar
            {
                Name = item.Folder.Name,
                OutlookCalendarId = item.Folder.Id,
                Path = item.Folder.Path,
                Color = this.GetCalendarColor(item.Folder.Path)
            };
        }
    }
}
