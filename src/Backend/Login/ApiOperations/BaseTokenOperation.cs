/*
 * Shared base for OAuth2 token requests. It POSTs a form body, set by subclasses, to
 * oauth2/access-token on AppConfig.ApiUrl and turns the JSON reply into an OAuth2Token. Parsing
 * returns null instead of throwing on an unusable response, so callers must treat null as a failed
 * token request.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Login.ApiOperations
{
    public abstract class BaseTokenOperation : BaseHttpApiOperation<OAuth2Token>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Subclasses pass this through SimpleCryptor.DecryptAscii before sending it.
        /// </summary>
        protected const string ClientSecret = "CLIENT_SECRET_PLACEHOLDER";
        protected const string AccessTokenUri = "oauth2/access-token";
        protected const string Scope = "login";

        protected BaseTokenOperation(CancellationToken cancellationToken = default) 
            : base(HttpMethod.Post, 
                   AppConfig.ApiUrl, 
                   AccessTokenUri,
                   cancellationToken: cancellationToken)
        {
            AcceptJsonAsResponse = true;
            // Auth validators are added to every token operation at construction.
            ValidationHandlerBuilder.WithAuthValidators();
        }

        /// <summary>
        /// Sends with the caller's HttpClient; a new request message is created each time the
        /// delegate runs.
        /// </summary>
        public async Task<OAuth2Token> SendDirectlyAsync(HttpClient client)
        {
            return await SendAsync(() => client.SendAsync(CreateRequest()));
        }

        protected override async Task<OAuth2Token> ParseResponseAsync(HttpResponseMessage response)
        {
            // A non-200 status or missing content yields null after a warning.
            if (response.StatusCode != System.Net.HttpStatusCode.OK || response.Content == null)
            {
                Log.Warn($"API: {GetRequestId()} request failed: Status:{response.StatusCode} Reason:{response.ReasonPhrase} "
                         + $"ContentNull:{response.Content == null}");
                return null;
            }

            string json = null;
            
            IDictionary<string, object> rootJObject;
            
            try
            {
                json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A cancellation here throws OperationCanceledException, which the catch below
                // turns into a null result, the same as a parse error.
                CancellationToken.ThrowIfCancellationRequested();
                rootJObject = fastJSON.JSON.Parse(json) as IDictionary<string, object>;
            }
            catch (System.Exception e)
            {
                // At most 1000 characters of the body are logged.
                Log.Warn(e, $"API: {GetRequestId()} not a JSON response: [{response.StatusCode}] "
                            + $"{StringUtils.SubstringMax(json, 1000)}");
                response.Dispose();
                return null;
            }


            var tokenType = JsonConvertor.GetString(rootJObject, "token_type");

            // The comparison is case-insensitive, so "bearer" passes; a missing token_type fails.
            if (!"Bearer".Equals(tokenType, System.StringComparison.OrdinalIgnoreCase))
            {
                Log.Warn($"API: {GetRequestId()} unknown token_type: {tokenType}");
                return null;
            }

            var accessToken = JsonConvertor.GetString(rootJObject, "access_token");

            if (string.IsNullOrEmpty(accessToken))
            {
                Log.Warn($"API: {GetRequestId()} no access_token returned.");
                return null;
            }

            // Not checked: a reply without refresh_token still yields a token.
            var refreshToken = JsonConvertor.GetString(rootJObject, "refresh_token");

            return new OAuth2Token()
            {
                AccessToken = accessToken,
                RefreshToken = refreshToken
            };
        }
    }
}
