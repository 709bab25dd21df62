/*
 * Gives BestHTTP's SignalR client bearer-token authentication from IOAuthTokenService.
 * StartAuthentication only checks that a non-empty token is available and reports the outcome
 * through the success or failure event. PrepareRequest adds the token as an Authorization header
 * and, for some requests, as an access_token query parameter, while PrepareUri adds the parameter
 * to WebSocket URIs. The token is requested from the service on each call.
 */
using System;
using BestHTTP;
using BestHTTP.Connections;
using BestHTTP.SignalRCore;
using JetBrains.Annotations;
using Sydenor.Backend.Login;

namespace Sydenor.Backend.Network.SignalR.SignalRProvider
{
    [UsedImplicitly]
    public class SignalRAuthenticationProvider : IAuthenticationProvider
    {
        private readonly IOAuthTokenService oAuthTokenService;
        
        public event OnAuthenticationSuccededDelegate OnAuthenticationSucceded;
        public event OnAuthenticationFailedDelegate OnAuthenticationFailed;
        public bool IsPreAuthRequired { get { return true; } }

        public SignalRAuthenticationProvider(IOAuthTokenService oAuthTokenService)
        {
            this.oAuthTokenService = oAuthTokenService;
        }
        
        /// <summary>
        /// Exceptions from the token service are caught and reported through OnAuthenticationFailed
        /// with the exception text, so none escapes this async void method.
        /// </summary>
        public async void StartAuthentication()
        {
            try
            {
                if (string.IsNullOrEmpty(await oAuthTokenService.GetAccessTokenAsync()))
                {
                    OnAuthenticationFailed?.Invoke(this, "Access token is null or empty");
                }
                else
                {
                    OnAuthenticationSucceded?.Invoke(this);
                }
            }
            catch (Exception e)
            {
                OnAuthenticationFailed?.Invoke(
                    this, $"Access token is not reachable. Exception: {e}");
            }
        }
        
        public async void PrepareRequest(HTTPRequest request)
        {
            string accessToken = await oAuthTokenService.GetAccessTokenAsync();
            if (!string.IsNullOrEmpty(accessToken))
            {
                request.SetHeader("Authorization", "Bearer " + accessToken);
            }
            // The query parameter is added only when the current URI is not plain HTTP and the
            // original URI is not WebSocket; the single token fetched above serves both the header
            // and the query.
            if (HTTPProtocolFactory.GetProtocolFromUri(request.CurrentUri) != SupportedProtocols.HTTP &&
                HTTPProtocolFactory.GetProtocolFromUri(request.Uri) != SupportedProtocols.WebSocket)
            {
                request.Uri = PrepareUriImpl(request.Uri, accessToken);
            }
        }

        public Uri PrepareUri(Uri uri)
        {
            // A query starting with "??" loses its first two characters and is returned without a
            // token being added.
            if (uri.Query.StartsWith("??"))
            {
                var builder = new UriBuilder(uri);
                builder.Query = builder.Query.Substring(2);
                return builder.Uri;
            }
            if (HTTPProtocolFactory.GetProtocolFromUri(uri) == SupportedProtocols.WebSocket)
            {
                uri = PrepareUriImpl(uri);
            }

            return uri;
        }

        public void Cancel()
        {
        }

        /// <summary>
        /// The URI is rebuilt from scheme, host, port and path, so any fragment is dropped. An
        /// existing query gets "&amp;" before the new parameter, and a null token gives an empty
        /// access_token value.
        /// </summary>
        private Uri PrepareUriImpl(Uri uri, string accessToken = null)
        {
            string query = string.IsNullOrEmpty(uri.Query) ? "" : uri.Query + "&";
            var ub = new UriBuilder(uri.Scheme, uri.Host, uri.Port, uri.AbsolutePath, query + "access_token=" + accessToken);
            return ub.Uri;
        }
    }
}
