// Stands in for Google.Apis.Calendar.v3 (Google's generated Calendar client, not served by NuGet):
// only the members 001 calls. The request plumbing is Google.Apis' own; since Google's server
// cannot be reached, a service built without its own HttpClientFactory is answered by
// LocalCalendarServer from a local folder.
using System.Collections.Generic;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(WithLocalServer(initializer))
        {
            CalendarList = new CalendarListResource(this);
            Events = new EventsResource(this);
        }

        private static Initializer WithLocalServer(Initializer initializer)
        {
            initializer.HttpClientFactory = initializer.HttpClientFactory ?? new LocalCalendarServer();
            return initializer;
        }

        public override IList<string> Features => new string[0];
        public override string Name => "calendar";
        public override string BaseUri => BaseUriOverride ?? "https://www.googleapis.com/calendar/v3/";
        public override string BasePath => "calendar/v3/";

        public virtual CalendarListResource CalendarList { get; }
        public virtual EventsResource Events { get; }

        public class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }
    }

    public class CalendarListResource
    {
        private readonly IClientService service;

        public CalendarListResource(IClientService service)
        {
            this.service = service;
        }

        public virtual ListRequest List() => new ListRequest(service);

        public class ListRequest : ClientServiceRequest<CalendarList>
        {
            public ListRequest(IClientService service) : base(service)
            {
                // Google's calendarList.list request registers query parameters such as pageToken
                // and maxResults; this stub registers none and has no PageToken, so the calendar
                // list is never paged.
                InitParameters();
            }

            public override string MethodName => "list";
            public override string HttpMethod => "GET";
            public override string RestPath => "users/me/calendarList";
        }
    }

    public class EventsResource
    {
        private readonly IClientService service;

        public EventsResource(IClientService service)
        {
            this.service = service;
        }

        public virtual ListRequest List(string calendarId) => new ListRequest(service, calendarId);

        public class ListRequest : ClientServiceRequest<Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service)
            {
                CalendarId = calendarId;
                InitParameters();
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public virtual string CalendarId { get; private set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public virtual bool? SingleEvents { get; set; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public virtual System.DateTime? TimeMin { get; set; }

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public virtual System.DateTime? TimeMax { get; set; }

            public override string MethodName => "list";
            public override string HttpMethod => "GET";
            public override string RestPath => "calendars/{calendarId}/events";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("calendarId", new Parameter { Name = "calendarId", IsRequired = true, ParameterType = "path" });
                // Google's events.list request registers many more query parameters, such as
                // maxResults and orderBy; this stub accepts only these four.
                foreach (var name in new[] { "pageToken", "singleEvents", "timeMin", "timeMax" })
                    RequestParameters.Add(name, new Parameter { Name = name, IsRequired = false, ParameterType = "query" });
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    using Newtonsoft.Json;

    public class CalendarList
    {
        [JsonProperty("items")]
        public virtual IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("summary")]
        public virtual string Summary { get; set; }

        [JsonProperty("backgroundColor")]
        public virtual string BackgroundColor { get; set; }
    }

    public class Events
    {
        [JsonProperty("items")]
        public virtual IList<Event> Items { get; set; }

        [JsonProperty("nextPageToken")]
        public virtual string NextPageToken { get; set; }
    }

    public class Event
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("summary")]
        public virtual string Summary { get; set; }

        [JsonProperty("description")]
        public virtual string Description { get; set; }

        [JsonProperty("location")]
        public virtual string Location { get; set; }

        [JsonProperty("start")]
        public virtual EventDateTime Start { get; set; }

        [JsonProperty("end")]
        public virtual EventDateTime End { get; set; }
    }

    public class EventDateTime
    {
        /// <summary>RFC 3339 text, set for a timed event; an all-day event has only Date.</summary>
        [JsonProperty("dateTime")]
        public virtual string DateTimeRaw { get; set; }

        /// <summary>DateTimeRaw as local time.</summary>
        [JsonIgnore]
        public virtual System.DateTime? DateTime
        {
            get => DateTimeRaw == null ? (System.DateTime?)null : System.DateTime.Parse(DateTimeRaw, System.Globalization.CultureInfo.InvariantCulture);
            set => DateTimeRaw = value?.ToString("o");
        }

        /// <summary>yyyy-mm-dd, set for an all-day event.</summary>
        [JsonProperty("date")]
        public virtual string Date { get; set; }
    }
}
