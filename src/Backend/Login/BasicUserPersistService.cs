/*
 * Refreshes and restores OAuth2 tokens over HTTP. The persisted value is the refresh token itself,
 * and restoring a user is simply a refresh with that value.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http;
using Sydenor.Backend.Login.ApiOperations;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Login
{
    [UsedImplicitly]
    public class BasicUserPersistService : IUserPersistService, IUserRefreshService
    {
        private readonly HttpClient internalHttpClient;
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static bool IsDebugLoggingEnabled => Log.IsDebugEnabled && AppConfig.DebugUserAuth;


        public BasicUserPersistService()
        {
            // The factory is resolved from the IoC container at construction, so it must be
            // registered before this service is created. A single client serves every refresh.
            internalHttpClient = IoC.Get<IHttpClientFactory>().CreateWithUA();
        }


        public Task<string> GetPersistToken(OAuth2Token token)
        {
            // A null token yields a null persist value.
            return Task.FromResult(token?.RefreshToken);
        }


        public async Task<OAuth2Token> GetRestoredUser(string persistToken)
        {
            // Restoring a user cannot be cancelled.
            return await Refresh(persistToken, CancellationToken.None);
        }


        public async Task<OAuth2Token> Refresh(string refreshToken, CancellationToken ct)
        {
            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Try to refresh login token.");
            }
            // The request is sent through the client created in the constructor.
            var op = new ApiRefreshTokenOperation(refreshToken, ct);
            return await op.SendDirectlyAsync(internalHttpClient);
        }
    }
}
