/*
 * Runs the single, final wizard page that connects a Google Calendar timeline. For a new timeline,
 * the user starts sign-in, which gets a credential under a per-page user id, and the page then
 * loads that account's calendars. For an existing timeline, the calendars load when the view
 * loads, using the timeline's stored user id, and its saved selection is ticked. When the wizard
 * asks to move on, the changes are applied on the UI dispatcher: name, color and selected calendar
 * ids are written to the timeline, which is then added to the state's added or updated list.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory timelineFactory;
		private readonly GoogleCalendarService googleCalendarService;
		private DelegateCommand authorizeCommand;
		private string title;
		private bool connectionStatusVisible;
		private Exception error;
		private GoogleCalendarListItem[] calendarList;
		private bool calendarListVisible;
		private UserCredential userCredential;
		/// <summary>
		/// A fresh id for each view model instance; it keys the credential request and calendar
		/// list for a new timeline and is stored as the timeline's UserId, so a later edit reloads
		/// with the same id.
		/// </summary>
		private readonly string userId = Guid.NewGuid().ToString();
		/// <summary>
		/// Set only while authorization is running; OnCancel uses a non-null value to tell that a
		/// sign-in is in progress.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;

		public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory,
			GoogleCalendarService googleCalendarService)
		{
			this.timelineFactory = timelineFactory;
			this.googleCalendarService = googleCalendarService;
			this.Title = Strings.ClientPlugins_Timelines_GoogleCalendar_AddGoogle_Title;
			this.TimelineName = Strings.ClientPlugins_Timelines_GoogleCalendar_AddGoogle_Title;
			this.HelpLink = WebTopics.HelpAddGoogleTimeline;
			this.AuthorizeCommand = new DelegateCommand(this.AuthorizeCommandExecute);
		}

		public DelegateCommand AuthorizeCommand
		{
			get { return this.authorizeCommand; }
			private set { this.authorizeCommand = value; }
		}

		public string Title
		{
			get { return this.title; }
			set
			{
				if (this.title == value)
				{
					return;
				}

				this.title = value;
				this.NotifyPropertyChanged(nameof(this.Title));
			}
		}

		public bool ConnectionStatusVisible
		{
			get { return this.connectionStatusVisible; }
			set
			{
				if (this.connectionStatusVisible == value)
				{
					return;
				}

				this.connectionStatusVisible = value;
				this.NotifyPropertyChanged(nameof(this.ConnectionStatusVisible));
				// Also raises a change for UserDataAlreadyAvailable, so bindings on that name
				// re-read whenever the status panel toggles.
				this.NotifyPropertyChanged("UserDataAlreadyAvailable");
			}
		}

		public Exception Error
		{
			get { return this.error; }
			set
			{
				if (this.error == value)
				{
					return;
				}

				this.error = value;
				// Shows the error in the page's message area as well as storing it.
				this.Messages.SetError(this.error, null);
				this.NotifyPropertyChanged(nameof(this.Error));
			}
		}

		public GoogleCalendarListItem[] CalendarList
		{
			get { return this.calendarList; }
			set
			{
				if (this.calendarList == value)
				{
					return;
				}

				this.calendarList = value;
				this.NotifyPropertyChanged(nameof(this.CalendarList));
			}
		}

		public bool CalendarListVisible
		{
			get { return this.calendarListVisible; }
			set
			{
				if (this.calendarListVisible == value)
				{
					return;
				}

				this.calendarListVisible = value;
				this.NotifyPropertyChanged(nameof(this.CalendarListVisible));
			}
		}

		public bool ConnectionSuccessful
		{
			// True when editing an existing timeline or after a credential was obtained, and only
			// while Error is null; a sign-in that succeeded but whose calendar load threw still
			// reports false.
			get { return (this.State.Timeline != null || this.userCredential != null) && this.Error == null; }
		}

		/// <summary>
		/// Being async void, any exception from the calendar load would escape unobserved, so it is
		/// caught and routed to Error.
		/// </summary>
		public override async void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);

			bool isNewTimeline = this.State.Timeline == null;
			if (isNewTimeline == false)
			{
				this.TimelineName = string.IsNullOrEmpty(this.State.Timeline.Name)
					? Strings.ClientPlugins_Timelines_GoogleCalendar_AddGoogle_Title
					: this.State.Timeline.Name;

				try
				{
					await this.LoadCalendarsAsync();
				}
				catch (Exception ex)
				{
					this.Error = ex;
				}
			}

			// Sign-in is offered only for new timelines; an existing one keeps the user id it was
			// saved with.
			this.AuthorizeCommand.IsEnabled = isNewTimeline;
		}

		/// <summary>
		/// Cancellation is swallowed without setting Error, while any other failure also clears the
		/// credential, so ConnectionSuccessful and ApplyChanges treat the page as not signed in.
		/// </summary>
		private async void AuthorizeCommandExecute()
		{
			try
			{
				this.IsBusy = true;
				this.IsCancellable = true;
				this.cancellationTokenSource = new CancellationTokenSource();
				await this.AuthorizeAsync(this.cancellationTokenSource.Token);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				this.userCredential = null;
				this.Error = ex;
			}
			finally
			{
				this.IsCancellable = false;
				this.IsBusy = false;
				// Clearing the source makes a later OnCancel skip the token and the close.
				this.cancellationTokenSource = null;
			}

			// Runs only with a credential, so a failed or cancelled sign-in keeps its error in Error.
			if (this.userCredential != null)
			{
				try
				{
					await this.LoadCalendarsAsync();
				}
				catch (Exception ex)
				{
					this.Error = ex;
				}
			}

			this.NotifyPropertyChanged("UserDataAlreadyAvailable");
			this.ConnectionStatusVisible = true;
		}

		private async Task LoadCalendarsAsync()
		{
			// A null Timeline casts to null and selects the new-timeline branch.
			var timeline = (GoogleCalendarTimeline) this.State.Timeline;
			if (timeline == null)
			{
				this.CalendarList = await this.googleCalendarService.GetCalendarListAsync(this.userId);
			}
			else
			{
				this.CalendarList = await this.googleCalendarService.GetCalendarListAsync(timeline.UserId);
				// Ticks each fetched calendar whose id is in the saved list; saved ids missing
				// from the fetched list are ignored.
				if (timeline.CalendarsIds != null)
				{
					EnumerableHelper.Each(this.CalendarList, calendar =>
					{
						if (timeline.CalendarsIds.Contains(calendar.Id))
						{
							calendar.IsSelected = true;
						}
					});
				}
			}

			this.CalendarListVisible = true;
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			// No next page and IsLastPage true make this the wizard's final step.
			return null;
		}

		public override async Task<bool> CanMoveToNextPage()
		{
			// StartNew runs on a pool thread, and ApplyChangesOnUiThread marshals ApplyChanges
			// back through the dispatcher because it sets bound properties.
			return await Task.Factory.StartNew(this.ApplyChangesOnUiThread);
		}

		public override bool IsLastPage
		{
			get { return true; }
		}

		private async Task<bool> AuthorizeAsync(CancellationToken cancellationToken)
		{
			this.userCredential = await this.googleCalendarService.GetUserCredentialAsync(this.userId, cancellationToken);
			return this.userCredential != null;
		}

		private bool ApplyChanges()
		{
			// Hides the status panel before validating; only the no-selection path shows it again.
			this.ConnectionStatusVisible = false;

			GoogleCalendarTimeline timeline;
			if (this.State.Timeline == null)
			{
				if (this.userCredential == null)
				{
					// A new timeline can't be created without a credential; this returns false
					// without setting an error.
					return false;
				}

				timeline = (GoogleCalendarTimeline) this.timelineFactory.CreateTimeline(GoogleCalendarLoaderPlugin.TimelineTypeName,
					GoogleCalendarTimeline.SchemaName);
				timeline.TypeName = GoogleCalendarLoaderPlugin.TimelineTypeName;
				timeline.UserId = this.userId;
				timeline.Description = "";
			}
			else
			{
				timeline = (GoogleCalendarTimeline) this.State.Timeline;
			}

			timeline.Name = string.IsNullOrEmpty(this.TimelineName) ? Strings.ClientPlugins_Timelines_GoogleCalendar_AddGoogle_Title
				: this.TimelineName;
			// The color is set to this fixed value on every save, edits included.
			timeline.Color = Color.AsArgb(0, 92, 92);

			// A list that was never loaded counts as empty, so the no-selection error applies.
			var selectedCalendars = (this.CalendarList ?? new GoogleCalendarListItem[0]).Where(calendar => calendar.IsSelected).ToArray();
			if (selectedCalendars.Any() == false)
			{
				this.Error = new ApplicationException(Strings.ClientPlugins_Timelines_GoogleCalendar_AddGoogle_CalendarOrUserMustBeSelected);
				this.ConnectionStatusVisible = true;
				return false;
			}

			timeline.CalendarsIds = selectedCalendars.Select(calendar => calendar.Id).ToArray();

			// The target list depends only on whether the state held a timeline when the page
			// opened.
			if (this.State.Timeline == null)
				this.State.AddedTimelines.Add(timeline);
			else
				this.State.UpdatedTimelines.Add(timeline);

			return true;
		}

		protected override void OnCancel()
		{
			// Acts only while authorization runs: it signals the token, then closes the wizard
			// with Cancel.
			if (this.cancellationTokenSource != null)
			{
				this.cancellationTokenSource.Cancel();
				this.Close(MessageButtons.Cancel);
			}
		}

		private bool ApplyChangesOnUiThread()
		{
			return Application.Current.Dispatcher.Invoke(this.ApplyChanges);
		}
	}
}
