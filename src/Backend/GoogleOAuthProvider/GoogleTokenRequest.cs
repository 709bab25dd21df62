/*
 * Builds a form-encoded POST to Google's OAuth token endpoint that exchanges an authorization
 * code, its code verifier and the client credentials for tokens, and turns the JSON reply into a
 * string dictionary.
 */
using Sydenor.Backend.Http.RequestManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using fastJSON;

namespace Sydenor.Backend.GoogleOAuthProvider
{
    public class GoogleTokenRequest : HttpDataRequestBase<IDictionary<string, string>>
    {
        private static Uri TokenRequestURI = new Uri(@"https://www.googleapis.com/oauth2/v4/token");

        public string TokenRequestBody { get; }

#pragma warning disable 612
        public GoogleTokenRequest(string code, string codeVerifier, string redirectURI, string clientID, string clientSecret)
#pragma warning restore 612
        : base(HttpMethod.Post, TokenRequestURI, QueueId.ServiceRequests, "application/x-www-form-urlencoded")
        {
            // Only the redirect URI passes through Uri.EscapeDataString; the other values are
            // inserted as given, and scope is sent empty.
            TokenRequestBody = $"code={code}" +
                               $"&redirect_uri={Uri.EscapeDataString(redirectURI)}" +
                               $"&client_id={clientID}" +
                               $"&code_verifier={codeVerifier}" +
                               $"&client_secret={clientSecret}" +
                               $"&scope=" +
                               $"&grant_type=authorization_code";
        }

        protected override IDictionary<string, string> ParseResult(string responseStr)
        {
            // The top-level JSON object is flattened with ToString on each value; null values stay
            // null rather than becoming empty strings.
            return ((IDictionary<string, object>)JSON.Parse(responseStr)).ToDictionary(x => x.Key, x => x.Value?.ToString());
        }

        protected override string GetRequestContentBody() => TokenRequestBody;
    }
}
