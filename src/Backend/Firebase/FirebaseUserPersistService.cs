/*
 * Keeps a signed-in user across sessions and refreshes the Firebase token. GetPersistToken asks
 * the backend for a persistence token. GetRestoredUser trades such a token at the restore endpoint
 * for a Firebase custom token and signs in with it through the auth adapter. Refresh asks the
 * adapter for a new ID token. Persist and restore failures are logged and returned as null, while
 * refresh failures become OAuth2InvalidGrantException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Firebase.GatewayApiOperation;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.Firebase
{
    public class FirebaseUserPersistService : IUserPersistService, IUserRefreshService
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly HttpRequestManager requestManager;
        private readonly FirebaseAuthAdapter authAdapter;

        private static bool IsDebugLoggingEnabled => Log.IsDebugEnabled && Settings.AppConfig.DebugUserAuth;

        public FirebaseUserPersistService(FirebaseAuthAdapter authAdapter)
        {
            // The request manager comes from the Caliburn.Micro IoC container, not from the
            // constructor arguments.
            this.requestManager = IoC.Get<HttpRequestManager>();
            this.authAdapter = authAdapter;
        }

        public async Task<string> GetPersistToken(OAuth2Token token)
        {
            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Try to persist user access token");
            }

            try
            {
                // Sent on the service-request queue; the operation's own retry policy runs before
                // any exception reaches the catch.
                var result = await new UserPersistApiGatewayOperation().SendAsync(requestManager, QueueId.ServiceRequests);
                if (IsDebugLoggingEnabled)
                {
                    Log.Debug("User access token was persisted");
                }

                // Null when the reply has no body object or no token; callers must handle null as
                // no persistence.
                return result?.PersistentToken;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Persist token cannot be loaded, cause: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the Firebase custom token for a persistence token, or null when the request
        /// fails or brings back nothing.
        /// </summary>
        private async Task<string> RestoreUser(string persistToken)
        {
            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Try to restore user persist token");
            }

            try
            {
                var result = await new UserRestoreApiGatewayOperation(persistToken).SendAsync(requestManager, QueueId.ServiceRequests);
                if (IsDebugLoggingEnabled)
                {
                    // Logs only whether a non-empty custom token came back, not the token itself.
                    Log.Debug("User persist token was restored {0}", !string.IsNullOrEmpty(result?.CustomToken));
                }

                return result?.CustomToken;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "User restore failed, cause: " + ex.Message);
                return null;
            }
        }

        public async Task<OAuth2Token> GetRestoredUser(string persistToken)
        {
            var firebaseToken = await RestoreUser(persistToken);
            // An empty or failed restore returns null here without calling Firebase.
            if (string.IsNullOrEmpty(firebaseToken))
            {
                return null;
            }

            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Try to login user by firebase");
            }

            try
            {
                var result = await authAdapter.LoginByCustomTokenAsync(firebaseToken);
                if (IsDebugLoggingEnabled)
                {
                    Log.Debug("User was logged by firebase");
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "User logging by firebase failed, cause: " + ex.Message);
                return null;
            }
        }

        public async Task<OAuth2Token> Refresh(string refreshToken, CancellationToken ct)
        {
            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Try to refresh firebase login token.");
            }

            // Any failure is rethrown as an invalid-grant error. A missing signed-in user is not a
            // failure, because the adapter then returns an empty token instead.
            try
            {
                return await authAdapter.Refresh();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Firebase refresh token failed, cause: " + ex.Message);
                throw new OAuth2InvalidGrantException(ex.Message);
            }
        }
    }
}
