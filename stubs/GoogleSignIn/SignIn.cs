// Plain stand-in for Google's sign-in service, which cannot be reached: the browser consent page
// (ConsentPage, an ICodeReceiver) and the token server (TokenServer, an HttpClientFactory for the
// sign-in flow). Google.Apis.Auth's own flow runs between them and stores the token it gets, but
// nothing here makes a real check: the consent page grants the account named by the setting
// GOOGLE_CALENDAR_ACCOUNT (environment variable) and refuses when it is unset, and the token server
// hands back that account name as access and refresh token, which the local Calendar server
// (stubs/GoogleCalendar) takes as the account's folder name.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Http;
using Newtonsoft.Json;

namespace GoogleSignIn.StandIn
{
    public class ConsentPage : ICodeReceiver
    {
        public const string AccountSetting = "GOOGLE_CALENDAR_ACCOUNT";

        public string RedirectUri => "http://127.0.0.1/authorize/";

        public Task<AuthorizationCodeResponseUrl> ReceiveCodeAsync(AuthorizationCodeRequestUrl url, CancellationToken taskCancellationToken)
        {
            var account = Environment.GetEnvironmentVariable(AccountSetting);
            return Task.FromResult(string.IsNullOrEmpty(account)
                ? new AuthorizationCodeResponseUrl { Error = "access_denied", ErrorDescription = "No account given in " + AccountSetting }
                : new AuthorizationCodeResponseUrl { Code = account });
        }
    }

    public class TokenServer : HttpClientFactory
    {
        protected override HttpMessageHandler CreateHandler(CreateHttpClientArgs args) => new Handler();

        private class Handler : HttpMessageHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var form = (await request.Content.ReadAsStringAsync()).Split('&').Select(p => p.Split('='))
                    .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
                var account = form["grant_type"] == "refresh_token" ? form["refresh_token"] : form["code"];
                var token = new TokenResponse { AccessToken = account, RefreshToken = account, TokenType = "Bearer", ExpiresInSeconds = 3600 };
                return new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(token), Encoding.UTF8, "application/json")
                };
            }
        }
    }
}
