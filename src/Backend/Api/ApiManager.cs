using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.Utils.Security;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Sends the requests of <see cref="ApiOperation{T}"/> to the app's API. Once a user is signed
    /// in, requests go through an <see cref="OAuth2Client"/> carrying the user's token; before
    /// that (sign-up) they go out without one.
    /// </summary>
    public class ApiManager
    {
        private const string BuiltInClientId = "CLIENT_ID_PLACEHOLDER";
        private const string BuiltInClientSecret = "CLIENT_SECRET_PLACEHOLDER";

        private readonly HttpClient http;
        private OAuth2Client oAuthClient;

        public ApiManager(IHttpClientFactory httpClientFactory)
        {
            http = httpClientFactory.CreateWithUA();
            Config = new OAuth2Config
            {
                ServerUri = AppConfig.ApiUrl,
                AccessTokenUri = "oauth2/access-token",
                ClientId = BuiltInClientId,
                ClientSecret = SimpleCryptor.DecryptAscii(BuiltInClientSecret),
                Scope = "login"
            };
        }

        public OAuth2Config Config { get; }

        /// <summary>
        /// Signs the following requests with the user's token, refreshed through the given service.
        /// </summary>
        public void SetOAuthClient(IUserRefreshService userRefreshService)
        {
            oAuthClient = new OAuth2Client(http, Config, userRefreshService, IoC.Get<IOAuthTokenService>());
        }

        /// <summary>
        /// Keeps the signed client for the next sign-in: once the token service holds no user
        /// token, SendAsync sends requests without one.
        /// </summary>
        public void Logout()
        {
        }

        internal Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            var client = oAuthClient;
            if (client != null && IoC.Get<IOAuthTokenService>().HasUserToken)
            {
                return client.SendAsync(request, token);
            }
            return http.SendAsync(request, token);
        }
    }
}
