/*
 * Keeps the signed-in user's OAuth2 token and refreshes it on demand or ahead of expiry. Callers
 * get the access token through GetAccessTokenAsync, which first waits for any refresh under way,
 * then refreshes if the token reports expired or a forced refresh was asked for. Refreshes go
 * through three OnlyOneTask wrappers; the forced one calls the internal one, which asks the
 * IUserRefreshService set by Init. Every change to the token passes through SetUserToken, which
 * publishes access-token messages, reads the Firebase user id from the JWT and schedules the
 * background check that RefreshAsync consults. A failed forced refresh clears the token, and every
 * failure except cancellation also publishes a forced-logout message.
 */
using System;using System.Globalization;using System.Threading;using System.Threading.Tasks;using Caliburn.Micro;using JetBrains.Annotations;using NLog;using Sydenor.Backend.Api;using Sydenor.Backend.Api.OAuth2;using Sydenor.Backend.Jwt;using Sydenor.Backend.Logging;using Sydenor.Backend.Refreshing;using Sydenor.Backend.Settings;using Sydenor.Backend.Utils;using Sydenor.Backend.Utils.DateTimeHelper;using Sydenor.Backend.Utils.Threading;using Sydenor.Utils.Threading;using PeldaRia.Logging;

namespace Sydenor.Backend.Login
{
    public class BasicOAuthTokenService : EventAggregatorSubscriber, IOAuthTokenService, IRefreshable
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Current token; null means no user is signed in. It is replaced only in SetUserToken,
        /// through Interlocked.Exchange.
        /// </summary>
        private OAuth2Token               token;
        private IUserRefreshService       userRefreshService;
        /// <summary>
        /// Wrappers for the plain, forced and internal refresh paths. RefreshAsync treats a
        /// non-null Get() on the forced or internal wrapper as a refresh under way and skips its
        /// own attempt.
        /// </summary>
        private readonly OnlyOneTask<bool> refreshTokenTask;
        private readonly OnlyOneTask<bool> forceRefreshTokenTask;
        private readonly OnlyOneTask<OAuth2Token> refreshTokenInternalTask;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        private readonly IJwtTokenDataProvider jwtTokenDataProvider;
        /// <summary>
        /// Background refresh schedule: armed by NextTokenRefreshTime, stopped when the token is
        /// cleared, and polled by RefreshAsync.
        /// </summary>
        private readonly ConstantRetryCheck accessTokenRefreshCheck;

        /// <summary>
        /// Debug output needs both the logger's debug level and the API-operation debug flag.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugApiOperation;

        public BasicOAuthTokenService(IEventAggregator messenger,
                                      ICurrentDateTimeProvider currentDateTimeProvider,
                                      IJwtTokenDataProvider jwtTokenDataProvider)
            : base(messenger)
        {
            this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));
            this.jwtTokenDataProvider = jwtTokenDataProvider ?? throw new ArgumentNullException(nameof(jwtTokenDataProvider));
            // RefreshTokenAsync returns false until Init supplies a refresh service, so these
            // wrappers can exist before a user logs in.
            refreshTokenTask = new OnlyOneTask<bool>(RefreshTokenAsync);
            forceRefreshTokenTask = new OnlyOneTask<bool>(ForceRefreshTokenAsync);
            refreshTokenInternalTask = new OnlyOneTask<OAuth2Token>(InternalRefreshTokenAsync);
            accessTokenRefreshCheck = new ConstantRetryCheck(this.currentDateTimeProvider);
        }

        // accessor

        public bool HasUserToken => token != null;

        public bool HasValidUserAccessToken => token != null && token.IsAccessTokenValid();

        public int UserId { get; private set; }

        public string FirebaseUid { get; private set; }
        
        /// <summary>
        /// Null when no token is held.
        /// </summary>
        public DateTime? TokenExpiration => token?.ExpiredAt;

        public async Task<string> GetAccessTokenAsync(CancellationToken ct, bool force = false)
        {
            // Cancellation is checked before and after the check-and-refresh step, so a request
            // cancelled during a refresh throws instead of returning a token.
            ct.ThrowIfCancellationRequested();
            await CheckAsync(force, ct);
            ct.ThrowIfCancellationRequested();
            return GetAccessToken();
        }

        public void InvalidateGrantToken(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            // Starts a forced refresh without awaiting it. The outcome, including a forced logout
            // on failure, shows up only through SetUserToken and the published messages.
            forceRefreshTokenTask.GetOrInvokeAsync(ct).AsyncCall();
        }

        public IOAuthTokenContainer GetTokenContainer( CancellationToken ct)
        {
            // The check is started but not awaited, so this returns at once while any refresh it
            // triggers keeps running.
            CheckAsync(false, ct).AsyncCall();
            return new OAuthTokenOnTimeContainer(this, ct);
        }

        public void Init(OAuth2Token newToken, IUserRefreshService refreshService)
        {
            // Logout calls Init(null, null) to clear both the refresh service and the token.
            userRefreshService = refreshService;
            SetUserToken(newToken);
        }

        public void SetUserToken(OAuth2Token newToken)
        {
            if (newToken != null)
            {
                // Only a changed access-token string triggers the side effects below; setting the
                // same token again only re-stores the object.
                if (!string.Equals(newToken.AccessToken, token?.AccessToken))
                {
                    UpdateFirebaseUserUid(newToken.AccessToken);
                    // PublishOnCurrentThread runs the handlers before the field is swapped below.
                    // Handlers that read this service still see the old token, while the message
                    // carries the new value.
                    messenger.PublishOnCurrentThread(new ApiAccessTokenChangedMessage(UserId, newToken.AccessToken));
                    NextTokenRefreshTime(newToken);
                }
            }
            else
            {
                // Clearing stops background refresh. The cleared message is sent only when a token
                // was actually held, so a repeated clear publishes nothing. UserId is left
                // unchanged here.
                accessTokenRefreshCheck.Stop();
                if (token != null)
                {
                    messenger.PublishOnCurrentThread(new ApiAccessTokenChangedMessage(UserId));
                }

                FirebaseUid = null;
            }

            Interlocked.Exchange(ref token, newToken);
        }

        private void UpdateFirebaseUserUid(string accessTokenValue)
        {
            try
            {
                var jwtToken = jwtTokenDataProvider.Decode(accessTokenValue);
                // Takes the "user_id" claim from the access token's JWT payload. Any exception
                // from decoding or from the lookup leaves FirebaseUid null.
                FirebaseUid = jwtToken.Payload["user_id"].ToString();
            }
            catch (Exception e)
            {
                Log.Error(e, "Application can not parse FUID");
                FirebaseUid = null;
            }
        }

        public void SetUserId(int userId)
        {
            // Zero means no user. Replacing one non-zero id with another is logged as a warning
            // but still applied.
            if (UserId != 0 && userId != 0)
            {
                Log.Warn($"{nameof(BasicOAuthTokenService)} has already userId: {UserId}");
            }

            UserId = userId;
        }

        public void Logout()
        {
            // The token is cleared first, so the access-token-cleared message still carries the
            // old UserId; the id is reset afterwards.
            Init(null,null);
            SetUserId(0);
        }

        public async Task RefreshAsync()
        {
            if (token == null)
            {
                return;
            }

            // Proceeds only when the schedule set by NextTokenRefreshTime says a check is due.
            if (!accessTokenRefreshCheck.CheckRetry())
            {
                return;
            }

            // If a forced or internal refresh is already under way, this pass does nothing rather
            // than start a second one.
            if (forceRefreshTokenTask.Get() != null || refreshTokenInternalTask.Get() != null)
            {
                return;
            }

            try
            {
                // On success the new token is stored. A null result clears the token, just as
                // SetUserToken(null) would.
                OnTokenRefreshed(await refreshTokenInternalTask.GetOrInvokeAsync());
            }
            catch (Exception e)
            {
                // Failures here are only logged, at debug level, and the current token is kept.
                // Once it expires, CheckAsync refreshes it on the next request.
                if (Debug)
                {
                    Log.Debug(e, "Unable to refresh token in advance.");
                }
            }
        }

        internal OAuth2Token GetOAuth2Token()
        {
            return token;
        }

        internal string GetAccessToken()
        {
            return token?.AccessToken;
        }

        private async Task CheckAsync(bool force, CancellationToken ct)
        {
            // Waiting for running refreshes first means the checks below see the token those
            // refreshes produce, not the one being replaced.
            await refreshTokenTask.AwaitIfRunningAsync();
            await forceRefreshTokenTask.AwaitIfRunningAsync();
            if (token == null)
            {
                // A cleared token, such as after a failed forced refresh, surfaces to callers as
                // an invalid-grant error.
                throw new OAuth2InvalidGrantException("Auth token is not valid");
            }

            // Expiry takes precedence over force. An expired token goes through RefreshTokenAsync,
            // which itself forces a refresh.
            if (token.IsExpiredNow())
            {
                await refreshTokenTask.GetOrInvokeAsync(ct);
            }
            else if (force)
            {
                await forceRefreshTokenTask.GetOrInvokeAsync(ct);
            }
        }

        private void OnInvalidGrant()
        {
            Log.Warn($"OAuth: user must login again, id: {UserId}");
            messenger.PublishOnCurrentThread(new ApiForceLogoutMessage(UserId));
        }

        private void OnInvalidClient()
        {
            Log.Warn($"OAuth: invalid app version: {UserId}");
            // Publishes the same forced-logout message as an invalid grant, with the extra flag
            // set for an invalid client.
            messenger.PublishOnCurrentThread(new ApiForceLogoutMessage(UserId, true));
        }

        private void OnTokenRefreshed(OAuth2Token result)
        {
            // This must be computed before SetUserToken swaps the field. Afterwards the comparison
            // would be made against the result itself and would always report no change.
            var refreshTokenChanged = IsRefreshTokenRefreshed(result);
            SetUserToken(result);
            if (refreshTokenChanged)
            {
                // Published only when the refresh-token text changed, so LoginManager re-persists
                // remember-me data only then.
                messenger.PublishOnCurrentThread(new ApiRefreshTokenChangedMessage(UserId, result.RefreshToken));
            }
        }

        private bool IsRefreshTokenRefreshed(OAuth2Token result)
        {
            // Null results, and results whose refresh token reports invalid, count as unchanged.
            if (result != null && result.IsRefreshTokenValid())
            {
                return !string.Equals(result.RefreshToken, token?.RefreshToken);
            }

            return false;
        }

        private async Task<bool> RefreshTokenAsync(CancellationToken ct)
        {
            // Returns false without refreshing when no refresh service or token is set, or when
            // the operation was cancelled.
            if (userRefreshService == null || token == null || ct.IsCancellationRequested)
            {
                return false;
            }

            await forceRefreshTokenTask.AwaitIfRunningAsync();
            if (ct.IsCancellationRequested)
            {
                return false;
            }

            // After any forced refresh finishes, the token is checked again. If it is no longer
            // expired, true is returned without a network call.
            if (token.IsExpiredNow())
            {
                return await forceRefreshTokenTask.GetOrInvokeAsync(ct);
            }

            if (ct.IsCancellationRequested)
            {
                return false;
            }
            return true;
        }

        private async Task<bool> ForceRefreshTokenAsync(CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                var result = await refreshTokenInternalTask.GetOrInvokeAsync(ct);
                ct.ThrowIfCancellationRequested();
                OnTokenRefreshed(result);
                return true;
            }
            catch (OAuth2InvalidClientException)
            {
                // Invalid-client and invalid-grant errors publish a forced logout, clear the token
                // and propagate unchanged.
                OnInvalidClient();
                SetUserToken(null);
                throw;
            }
            catch (OAuth2InvalidGrantException)
            {
                OnInvalidGrant();
                SetUserToken(null);
                throw;
            }
            catch (OperationCanceledException)
            {
                // Cancellation also clears the token, but returns false and publishes no logout
                // message.
                SetUserToken(null);
                return false;
            }
            catch (Exception e)
            {
                // Any other error is treated as an invalid grant and rethrown as
                // OAuth2InvalidGrantException carrying the original message.
                OnInvalidGrant();
                SetUserToken(null);
                throw new OAuth2InvalidGrantException(e.Message);
            }
        }

        private async Task<OAuth2Token> InternalRefreshTokenAsync()
        {
            // Uses whichever refresh token is current when the call starts, and passes no
            // cancellation token.
            return await userRefreshService.Refresh(token?.RefreshToken, default);
        }

        private void NextTokenRefreshTime(OAuth2Token token)
        {
            if (token == null)
            {
                return;
            }

            var now = currentDateTimeProvider.GetNow();

            var tokenLifeTime = token.ExpiredAt - now;
            // An already expired token schedules nothing; CheckAsync refreshes it on next use.
            if (tokenLifeTime.TotalMilliseconds <= 0) return;

            // Example: with 60 minutes of lifetime left, the first check falls at now + 50 minutes
            // (5/6 of the lifetime), and retries follow every 100 seconds (1/36 of it). The
            // resulting time is labelled UTC.
            var firstCheckTime = new DateTime((now.Ticks + tokenLifeTime.Ticks * 5 / 6), DateTimeKind.Utc);
            var retryCheckInterval = new TimeSpan(tokenLifeTime.Ticks / 36);
            accessTokenRefreshCheck.Activate(retryCheckInterval, firstCheckTime);

            if (Debug)
            {
                Log.Debug("New access token has been set. The first refresh will be at " +
                          $"{firstCheckTime.ToString("o", CultureInfo.InvariantCulture)} UTC " +
                          $"with interval {retryCheckInterval} for further attempts.");
            }
        }
    }
}
