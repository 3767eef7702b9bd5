// Stands in for Google's Calendar server, which cannot be reached: answers the calendar list and
// event list requests of CalendarService from JSON files in the folder named by the setting
// GOOGLE_CALENDAR_FOLDER (environment variable). The folder holds one subfolder per account, named
// as the account's access token (see stubs/GoogleSignIn), and in it one file per calendar:
//   {"id": "...", "summary": "...", "backgroundColor": "#rrggbb", "items": [events as Google
//    writes them, with "start"/"end" as {"dateTime": RFC 3339} or {"date": "yyyy-mm-dd"}]}
// Events are filtered as Google does: end after timeMin and start before timeMax.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Google.Apis.Calendar.v3
{
    public class LocalCalendarServer : HttpClientFactory
    {
        public const string FolderSetting = "GOOGLE_CALENDAR_FOLDER";
        private const int PageSize = 250;

        protected override HttpMessageHandler CreateHandler(CreateHttpClientArgs args) => new Handler();

        private class Handler : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                return Task.FromResult(Answer(request));
            }
        }

        private static HttpResponseMessage Answer(HttpRequestMessage request)
        {
            var folder = Environment.GetEnvironmentVariable(FolderSetting);
            if (string.IsNullOrEmpty(folder))
                throw new InvalidOperationException("Set " + FolderSetting + " to the folder of calendars.");
            var auth = request.Headers.Authorization;
            var account = auth == null ? null : Path.Combine(folder, auth.Parameter ?? "");
            if (auth == null || auth.Scheme != "Bearer" || !Directory.Exists(account))
                return Error(HttpStatusCode.Unauthorized, "Invalid Credentials");

            var calendars = Directory.GetFiles(account, "*.json").OrderBy(f => f, StringComparer.Ordinal).Select(Read).ToList();
            var path = request.RequestUri.AbsolutePath;
            if (path.EndsWith("/users/me/calendarList"))
            {
                var entries = calendars.Select(c => new JObject(c.Properties().Where(p => p.Name != "items")));
                return Json(HttpStatusCode.OK, new JObject { ["kind"] = "calendar#calendarList", ["items"] = new JArray(entries) });
            }

            var match = Regex.Match(path, "/calendars/([^/]+)/events$");
            var calendar = match.Success
                ? calendars.FirstOrDefault(c => (string)c["id"] == Uri.UnescapeDataString(match.Groups[1].Value))
                : null;
            if (calendar == null)
                return Error(HttpStatusCode.NotFound, "Not Found");

            var query = request.RequestUri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            var timeMin = query.TryGetValue("timeMin", out var min) ? DateTimeOffset.Parse(min) : DateTimeOffset.MinValue;
            var timeMax = query.TryGetValue("timeMax", out var max) ? DateTimeOffset.Parse(max) : DateTimeOffset.MaxValue;
            var skip = query.TryGetValue("pageToken", out var token) ? int.Parse(token) : 0;
            var events = (calendar["items"] ?? new JArray())
                .Where(e => Time(e["end"]) > timeMin && Time(e["start"]) < timeMax).ToList();
            var page = new JObject { ["kind"] = "calendar#events", ["items"] = new JArray(events.Skip(skip).Take(PageSize)) };
            if (skip + PageSize < events.Count)
                page["nextPageToken"] = (skip + PageSize).ToString();
            return Json(HttpStatusCode.OK, page);
        }

        /// <summary>A timed event's instant, or local midnight for an all-day event's date.</summary>
        private static DateTimeOffset Time(JToken eventTime)
        {
            return eventTime["dateTime"] != null
                ? DateTimeOffset.Parse((string)eventTime["dateTime"])
                : new DateTimeOffset(DateTime.Parse((string)eventTime["date"]));
        }

        private static JObject Read(string file)
        {
            // Dates stay text, so they go back to the client as written.
            using (var reader = new JsonTextReader(new StreamReader(file)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        private static HttpResponseMessage Error(HttpStatusCode code, string message)
        {
            return Json(code, new JObject { ["error"] = new JObject { ["code"] = (int)code, ["message"] = message } });
        }

        private static HttpResponseMessage Json(HttpStatusCode code, JObject body)
        {
            return new HttpResponseMessage(code)
            {
                Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json")
            };
        }
    }
}
