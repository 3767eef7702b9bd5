/*
 * Reads a user's Google calendars and events with read-only access. GetUserCredentialAsync runs
 * the sign-in once and stores the resulting token in a file data store keyed by the user id.
 * GetCalendarListAsync and GetEvents then load that stored token through a fresh
 * authorization-code flow, so they never prompt and they fail when nothing is stored. Every flow
 * and data store is built anew on each call from the helper's client secrets file and credentials
 * directory. GetEvents keeps only the requested calendars and reads every page of events for each
 * of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Common;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using GoogleSignIn.StandIn;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Signs users in to Google Calendar (read only) and reads their calendars and events. Each
    /// user id's credential is kept in the credentials directory, so later reads need no sign-in.
    /// </summary>
    public class GoogleCalendarService
    {
        private const string ApplicationName = "Google Calendar timeline";
        private static readonly string[] Scopes = { CalendarService.Scope.CalendarReadonly };
        private readonly GoogleCalendarDirectoryHelper directoryHelper;

        public GoogleCalendarService(GoogleCalendarDirectoryHelper directoryHelper)
        {
            this.directoryHelper = directoryHelper;
        }

        /// <summary>Signs userId in (consent, then the token exchange) and stores its credential.</summary>
        public Task<UserCredential> GetUserCredentialAsync(string userId, CancellationToken cancellationToken)
        {
            // The consent page takes the user through consent. The token is saved into the same
            // credentials directory that LoadCredentialAsync later reads, under the same userId
            // key.
            return GoogleWebAuthorizationBroker.AuthorizeAsync(CreateFlowInitializer(), Scopes, userId, cancellationToken,
                CreateDataStore(), new ConsentPage());
        }

        /// <summary>Lists the calendars of a user signed in before; fails if none is stored.</summary>
        public async Task<GoogleCalendarListItem[]> GetCalendarListAsync(string userId)
        {
            // The credential is loaded before any request is made, so a user who has not signed in
            // fails without a network call. A null Items list gives an empty array instead of an
            // exception.
            var calendarList = await CreateCalendarService(await LoadCredentialAsync(userId)).CalendarList.List().ExecuteAsync();
            return (calendarList.Items ?? new CalendarListEntry[0]).Select(c => new GoogleCalendarListItem { Id = c.Id }).ToArray();
        }

        /// <summary>The events from..to of the user's calendars among calendarIds, one group per calendar.</summary>
        public IEnumerable<CalendarGroup> GetEvents(string userId, DateTime from, DateTime to, string[] calendarIds)
        {
            // This method is synchronous, so it blocks on the token load. The same service object
            // serves both the calendar list and every events request.
            var service = CreateCalendarService(LoadCredentialAsync(userId).GetAwaiter().GetResult());
            var calendars = service.CalendarList.List().Execute().Items ?? new CalendarListEntry[0];
            // Calendars whose ids are not in calendarIds are dropped. An id in calendarIds that
            // the user's list lacks yields no group. The outer ToArray reads the calendars one at
            // a time, and each calendar's events are fully fetched by the inner ToArray.
            return calendars.Where(c => calendarIds.Contains(c.Id)).Select(c => new CalendarGroup
            {
                Id = c.Id,
                Title = c.Summary,
                Color = ToColor(c.BackgroundColor),
                CalendarEvents = GetCalendarEvents(service, c.Id, from, to).Select(CalendarEvent.FromGoogleEvent).ToArray()
            }).ToArray();
        }

        /// <summary>
        /// Yields events lazily, one page per request, until the server stops returning a
        /// continuation token.
        /// </summary>
        private static IEnumerable<Event> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            // A null token asks for the first page. For example, three pages take two returned
            // tokens, and the loop ends when the third page has no NextPageToken.
            string pageToken = null;
            do
            {
                var request = service.Events.List(calendarId);
                // Both bounds are sent with every page request, so all pages share the same time
                // window.
                request.TimeMin = from;
                request.TimeMax = to;
                // Recurring events come as their single occurrences.
                request.SingleEvents = true;
                request.PageToken = pageToken;
                var events = request.Execute();
                foreach (var calendarEvent in events.Items ?? new Event[0])
                    yield return calendarEvent;
                pageToken = events.NextPageToken;
            } while (pageToken != null);
        }

        /// <summary>"#rrggbb" as an ARGB colour.</summary>
        private static int ToColor(string backgroundColor)
        {
            // The value must be exactly "#" followed by six hex digits, and anything shorter or
            // non-hex throws. For example, "#1a2b3c" gives the bytes 26, 43 and 60, which are
            // passed to Color.AsArgb in the same order as they appear in the string.
            return Color.AsArgb(Convert.ToByte(backgroundColor.Substring(1, 2), 16),
                Convert.ToByte(backgroundColor.Substring(3, 2), 16), Convert.ToByte(backgroundColor.Substring(5, 2), 16));
        }

        private async Task<UserCredential> LoadCredentialAsync(string userId)
        {
            // A new flow built from the same initializer reads the token that
            // GetUserCredentialAsync stored, because both use the same data store.
            var flow = new GoogleAuthorizationCodeFlow(CreateFlowInitializer());
            var token = await flow.LoadTokenAsync(userId, CancellationToken.None);
            // A null token means this user id was never signed in, or its stored file is gone.
            if (token == null)
            {
                throw new InvalidOperationException("User " + userId + " has not signed in to Google Calendar.");
            }

            // Wrapping the token with its flow lets the library refresh an expired access token
            // through that flow.
            return new UserCredential(flow, userId, token);
        }

        private GoogleAuthorizationCodeFlow.Initializer CreateFlowInitializer()
        {
            return new GoogleAuthorizationCodeFlow.Initializer
            {
                ClientSecrets = GoogleClientSecrets.FromFile(directoryHelper.ClientSecretsPath).Secrets,
                Scopes = Scopes,
                DataStore = CreateDataStore(),
                // Google's token server cannot be reached: its stand-in answers the token requests.
                HttpClientFactory = new TokenServer()
            };
        }

        private FileDataStore CreateDataStore()
        {
            // Passing true makes the directory be used as given, not placed under the user's
            // application data folder.
            return new FileDataStore(directoryHelper.CredentialsDirectory, true);
        }

        private static CalendarService CreateCalendarService(UserCredential credential)
        {
            // The credential authorizes every request this service sends.
            return new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credential,
                ApplicationName = ApplicationName
            });
        }
    }
}
