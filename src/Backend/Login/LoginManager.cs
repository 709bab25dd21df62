/*
 * Drives sign-in, sign-up and logout for the backend user. Every login flow ends up in DoSignIn,
 * which gets an OAuth2 token, hands it to the token service, and loads user data. Remembered users
 * are loaded from the local store; fresh logins load from the API with retries. DoSignIn then
 * saves and configures the user, stores or drops the remember-me entry, and builds the result. If
 * any step fails, it signs out of the auth adapter and the API and rethrows the adapter's
 * translated exception. Remember-me keeps an encrypted refresh token in each user's settings, kept
 * current by the refresh-token-changed handler. The last logged user's id in app settings drives
 * LoginLastLoggedUser.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Firebase;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login.AuthProvider.Apple;
using Sydenor.Backend.Login.ApiOperations;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Http;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils.Security;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Net;

namespace Sydenor.Backend.Login
{
    [UsedImplicitly]
    public class LoginManager: EventAggregatorSubscriber, ILoginManager, IHandle<ApiRefreshTokenChangedMessage>, IHandle<UserRefreshedMessage>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static bool IsDebugLoggingEnabled => Log.IsDebugEnabled && AppConfig.DebugUserAuth;

        /// <summary>
        /// Attempt counts for loading the user after sign-in. Sign-up and third-party flows retry
        /// because the API may answer 404 until the account exists; password login tries only once.
        /// </summary>
        private const int LoadingUserDataAttemptNumberSignUp = 10;
        private const int LoadingUserDataAttemptInterval = 1;
        private const int LoadingUserDataAttemptNumberLogIn = 1;
        /// <summary>
        /// Saved as the last logged user to mean none; LoginLastLoggedUser ignores ids at or below
        /// zero.
        /// </summary>
        private const int NoRememberedLoggedUserId = 0;

        private readonly ApiManager          apiManager;
        private readonly AppSettingsManager  settingsManager;
        private readonly UserContainer       userContainer;
        private readonly ILoggingManager     loggingManager;
        private readonly IUserPersistService userPersistService;
        private readonly UserDao             userDao;
        private readonly IOAuthTokenService  oAuthTokenService;
        private readonly HttpRequestManager  requestManager;
        private readonly FeatureManager      featureManager;
        private readonly ICancellationManager cancellationManager;
        private readonly IBuildConfig        buildConfig;

        /// <summary>
        /// Set by CheckAndSetLoginInProgress and cleared on both exits of DoSignIn, so a login
        /// started while another is running fails at once.
        /// </summary>
        private bool loginInProgress;
        private readonly IAuthAdapter authAdapter;

        /// <summary>
        /// The id is 0 before any login and after Logout, which reads as not logged in.
        /// </summary>
        public bool IsLogged => LoggedUserId > 0;
        public int  LoggedUserId { get; private set; }
        public bool LoggedUserAccountSet { get; private set; }


        public LoginManager(ApiManager apiManager, AppSettingsManager settingsManager, UserContainer userContainer, ILoggingManager loggingManager,
                            IOAuthTokenService oAuthTokenService, HttpRequestManager requestManager, ICancellationManager cancellationManager,
                            IEventAggregator messenger, FeatureManager featureManager, IBuildConfig buildConfig)
        :base( messenger )
        {
            this.apiManager = apiManager;
            this.settingsManager = settingsManager;
            this.userContainer = userContainer;
            this.loggingManager = loggingManager;
            this.oAuthTokenService = oAuthTokenService;
            this.requestManager = requestManager;
            this.cancellationManager = cancellationManager;
            this.featureManager = featureManager;
            this.buildConfig = buildConfig;

            userDao = IoC.Get<UserDao>();

            var firebaseAppProvider = IoC.Get<IFirebaseAppProvider>();
            // One adapter instance serves both the direct sign-in calls and the persist service,
            // which is also registered with ApiManager as its OAuth client.
            var firebaseAuthAdapter = new FirebaseAuthAdapter(firebaseAppProvider);
            authAdapter = firebaseAuthAdapter;
            userPersistService = new FirebaseUserPersistService(firebaseAuthAdapter);
            apiManager.SetOAuthClient(userPersistService);
        }
        

        public async Task<LoggedUserInfo> LoginLastLoggedUser()
        {
            // Reads the id saved by SaveLoggedUser; zero or a negative value means no automatic
            // login.
            var lastLoggedUserId = settingsManager.Load().LoggedUser;
            if (lastLoggedUserId <= 0)
            {
                return null;
            }
            return await LoginUserById(lastLoggedUserId);
        }


        public async Task<LoggedUserInfo> LoginUserById(int userId)
        {
            try
            {
                // Uses the remembered token plus locally stored user data (FreshData false).
                // Passing rememberMe true saves the remember-me entry again.
                return await DoSignIn(
                    AuthType.UserId,
                    async () => await GetRememberedToken(userId),
                    () => Task.FromResult(new LoginUserData { UserData = userDao.Load(userId), FreshData = false }),
                    true);
            }
            catch (Exception)
            {
                // Any failure, including a missing or undecryptable remembered token, drops that
                // user's remember-me entry and returns null instead of throwing.
                RemoveRememberMe(userId);
                return null;
            }
        }


        public async Task<LoggedUserInfo> LoginByPassword(string email, string password, bool rememberMe)
        {
            return await DoApiSignIn(
                AuthType.EmailPass,
                async () => await authAdapter.LoginByUserCredentialsAsync(ClearString(email), ClearString(password)),
                LoadingUserDataAttemptNumberLogIn, rememberMe);
        }


        public async Task<LoggedUserInfo> SignUpAsync(string email, string password, bool rememberMe)
        {
            return await DoApiSignIn(
                AuthType.EmailPass,
                async () => await authAdapter.SignUpByUserCredentialsAsync(ClearString(email), ClearString(password)),
                LoadingUserDataAttemptNumberSignUp, rememberMe);
        }


        public async Task<LoggedUserInfo> SignInWithApple(AppleAuthResult appleAuthResult, bool rememberMe)
        {
            return await DoApiSignIn(
                AuthType.AppleId,
                async () => await authAdapter.SignInByAppleTokensAsync(
                    appleAuthResult.IdentityToken,
                    appleAuthResult.AuthorizationCode,
                    appleAuthResult.RawNonce),
                LoadingUserDataAttemptNumberSignUp, rememberMe);
        }


        public async Task<LoggedUserInfo> SignInWithFacebook(string accessToken, bool rememberMe)
        {
            return await DoApiSignIn(
                AuthType.Facebook,
                async () => await authAdapter.SignInByFacebookTokenAsync(accessToken),
                LoadingUserDataAttemptNumberSignUp, rememberMe);
        }


        public async Task<LoggedUserInfo> SignInWithTg(OAuth2Token accessToken)
        {
            // The caller supplies the token directly, and remember-me is always kept.
            return await DoApiSignIn(
                AuthType.Lorvavo,
                () => Task.FromResult(accessToken),
                LoadingUserDataAttemptNumberSignUp, true);
        }

        public void Logout()
        {
            if (!IsLogged)
            {
                return;
            }

            if (IsDebugLoggingEnabled)
            {
                Log.Debug($"Try to user {LoggedUserId} logout");
            }
            // Cleared before the teardown below, so IsLogged is already false while the other
            // services shut down.
            LoggedUserId = 0;
            userContainer.LogoutAll();
            userContainer.RemoveAll();
            cancellationManager.CancelAllUserOperation();
            apiManager.Logout();
            oAuthTokenService.Logout();

            // Only the automatic-login id is reset. Remember-me entries stay, so the user still
            // appears in GetRememberedUsers.
            SaveLoggedUser(NoRememberedLoggedUserId);
            loggingManager.SetUser(null, null, null);
            authAdapter.SignOut();

            Log.Info("User logged out");
        }

        public IReadOnlyList<UserData> GetRememberedUsers()
        {
            var allUsers = userDao.GetAll();
            // Drops every locally stored user that has no stored remember-me value.
            allUsers.RemoveAll(u => string.IsNullOrEmpty(GetRememberMe(u.Id)));
            return allUsers.AsReadOnly();
        }

        public void RemoveRememberMe(int id)
        {
            // Clears the entry by sending a null refresh token through the same encrypt-and-save
            // path.
            PersistRememberUser(id, null);
        }

        public async Task<bool> CheckUserEmailAsync(string email)
        {
            var retryPolicy = new RetryHttpRequestAsyncPolicy.Builder()
                .WithConstDelay(3)
                .Build();
            // Sent on the service-request queue; only the registration flag is returned.
            var result = await new CheckUserEmailApiGatewayOperation(email, retryPolicy).SendAsync(
                requestManager, QueueId.ServiceRequests);
            return result.IsRegistered;
        }

        // IHandle

        void IHandle<ApiRefreshTokenChangedMessage>.Handle(ApiRefreshTokenChangedMessage m)
        {
            if (Disposed)
            {
                return;
            }
            // Saves the new refresh token only for users who already have a remember-me entry, so
            // a user who opted out is not remembered again by a refresh.
            if (string.IsNullOrEmpty(UserSettingsDataHelper.LoadRememberMe(userDao, m.UserId, buildConfig)))
            {
                return;
            }
            PersistRememberUser(m.UserId, m.RefreshToken);
        }

        void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
        {
            if (Disposed)
            {
                return;
            }
            // Updates the account flag only for the user who is currently logged in.
            if (message?.User != null && message.User.Id == LoggedUserId)
            {
                LoggedUserAccountSet = message.User.AccountSet;
            }
        }

        // Internal methods

        private async Task<LoggedUserInfo> DoSignIn(
            AuthType authType,
            Func<Task<OAuth2Token>> tokenRetrieve, Func<Task<LoginUserData>> userDataRetrieve,
            bool rememberMe, [CallerMemberName] string caller = null)
        {
            // Kept outside the try, so a rejected second login does not reach the catch and sign
            // out the login already running.
            CheckAndSetLoginInProgress();
            if (IsDebugLoggingEnabled)
            {
                Log.Debug($"{caller} starting");
            }
            try
            {
                var token = await tokenRetrieve.Invoke();
                if (IsDebugLoggingEnabled)
                {
                    Log.Debug($"{caller} token retrieve ok");
                }
                var userData = await LoginUserByToken(token, userDataRetrieve);
                // Ensures a settings record exists for the user before remember-me data is saved.
                userDao.CreateSettingsIfNotExist(userData.Id);
                // With rememberMe false a null token is passed, which removes any stored
                // remember-me entry.
                SetRememberUser(userData.Id, rememberMe? token: null);
                InitAfterLogin(userData);
                loginInProgress = false;
                return new LoggedUserInfo(userData, userContainer.Get<IUserManager>().GetRemoteSettings());
            }
            catch (Exception ex)
            {
                Log.Warn(ex, caller + " failed: " + ex.Message);
                loginInProgress = false;
                // Rolls back by signing out of the auth adapter and the API, then throws whatever
                // HandleAuthException builds for this auth type.
                authAdapter.SignOut();
                apiManager.Logout();
                throw authAdapter.HandleAuthException(ex, authType);
            }
        }

        private async Task<LoggedUserInfo> DoApiSignIn(
            AuthType authType,
            Func<Task<OAuth2Token>> tokenRetrieve, int numRetries, bool rememberMe, [CallerMemberName] string caller = null)
        {
            // Fresh flows load the user from the API and mark the data FreshData true. Caller is
            // forwarded so the logs name the public method.
            return await DoSignIn(authType, tokenRetrieve, async () =>
            {
                var userData = await WaitForAccountCreating(numRetries);
                return new LoginUserData { UserData = userData, FreshData = true };
            }, rememberMe, caller);
        }

        private void CheckAndSetLoginInProgress()
        {
            if (loginInProgress)
            {
                throw new InvalidOperationException("Login already running");
            }

            loginInProgress = true;
        }

        private async Task<OAuth2Token> GetRememberedToken(int userId)
        {
            // Every step here throws on failure: an empty or undecryptable stored token, a user
            // missing from the local store, or a restored token that is null or reports an invalid
            // access token. LoginUserById catches all of these.
            var rememberToken = DecryptRememberMe(GetRememberMe(userId));
            if (string.IsNullOrEmpty(rememberToken))
                throw new NullReferenceException("Refresh token null or empty");

            if (userDao.Load(userId) == null)
            {
                throw new Exception($"User {userId} does not exist");
            }

            var firebaseToken =await userPersistService.GetRestoredUser(rememberToken);

            if(firebaseToken == null || !firebaseToken.IsAccessTokenValid())
            {
                throw new NullReferenceException("OAuth token null or empty");
            }
            return firebaseToken;
        }

        private void InitAfterLogin(UserData userData)
        {
            var currentUser = new LoggedUserInfo(userData, IoC.Get<IUserManager>().GetRemoteSettings());
            userContainer.Init(currentUser);
        }

        private static async Task<UserData> WaitForAccountCreating(int attempts)
        {
            // Example: sign-up passes 10, so the user request is retried up to that count with a
            // constant delay, and a 404 response counts as transient.
            var accountCreateOperation = new ApiOperationGetUser(null, new RetryHttpRequestAsyncPolicy.Builder()
                .WithConstDelay(attempts, LoadingUserDataAttemptInterval)
                .WithCustomTransientHttpStatus(HttpStatusCode.NotFound)
                .Build());
            return await accountCreateOperation.SendAsync(true);
        }

        private void SetRememberUser(int userId, OAuth2Token token)
        {
            // The logged-user id is saved even when remember-me is off.
            SaveLoggedUser(userId);
            //GetAndSavePersistToken calls PersistRememberUser internally after successful token obtaining
            GetAndSavePersistToken(userId, token);
        }

        private void GetAndSavePersistToken(int userId, OAuth2Token token)
        {
            if (token == null)
            {
                RemoveRememberMe(userId);
                return;
            }
            // The continuation runs on the caller's synchronization context, so this must be
            // called on a thread that has one; TaskScheduler.FromCurrentSynchronizationContext
            // throws otherwise.
            userPersistService.GetPersistToken(token)
                .ContinueWith(pTokenRes =>
                    {
                        if (pTokenRes.Status == TaskStatus.RanToCompletion)
                        {
                            PersistRememberUser(userId, pTokenRes.Result);
                        }
                        else
                        {
                            Log.Warn(pTokenRes.Exception, "Obtaining persist token was not successful");
                            // The continuation may run after a different user has logged in, so
                            // the auto-login id is reset only if this user is still the logged
                            // one.
                            if (userId == LoggedUserId)
                            {
                                SaveLoggedUser(NoRememberedLoggedUserId);
                            }
                            RemoveRememberMe(userId);
                        }
                    },
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        private async Task<UserData> LoginUserByToken(OAuth2Token token, Func<Task<LoginUserData>> userDataProvider)
        {
            if (token == null) throw new ArgumentNullException(nameof(token));
            // The token service and user operations are set up before the user data provider runs.
            // The token service learns the user id only once that data arrives.
            oAuthTokenService.Init(token, userPersistService);
            cancellationManager.UserInit();
            var loginUserData = await userDataProvider();
            oAuthTokenService.SetUserId(loginUserData.UserData.Id);
            userDao.Save(loginUserData.UserData);
            loggingManager.SetUser(loginUserData.UserData.Username, loginUserData.UserData.Id.ToString(), loginUserData.UserData.Email);
            userContainer.Configure(loginUserData.UserData, loginUserData.FreshData, featureManager);
            // Set last, so IsLogged turns true only after the user has been saved and configured.
            LoggedUserId = loginUserData.UserData.Id;
            LoggedUserAccountSet = loginUserData.UserData.AccountSet;
            return loginUserData.UserData;
        }

        // User persist helpers

        private string GetRememberMe(int userId)
        {
            return UserSettingsDataHelper.LoadRememberMe(userDao, userId, buildConfig);
        }
        
        private void PersistRememberUser(int userId, string refreshToken)
        {
            UserSettingsDataHelper.SaveRememberMeData(userDao, userId, EncryptRememberMe(refreshToken), buildConfig);
        }

        private void SaveLoggedUser(int userId)
        {
            settingsManager.SaveIf(s =>
            {
                // Returns false when the stored id already matches, which reports no change to
                // SaveIf.
                if (s.LoggedUser == userId)
                {
                    return false;
                }

                s.LoggedUser = userId;
                return true;
            });
        }

        private static string EncryptRememberMe(string token) => SimpleCryptor.EncryptAscii(token);

        private static string DecryptRememberMe(string token)
        {
            try
            {
                return SimpleCryptor.DecryptAscii(token);
            }
            catch (Exception e)
            {
                // A failed decryption is logged and returns null, which GetRememberedToken treats
                // the same as a missing token.
                Log.Error(e, $"DecryptRememberMe failed with: {e.Message}");
            }

            return null;
        }

        private static string ClearString(string value)
        {
            // Removes only line feeds, so an email ending in a line feed loses it while carriage
            // returns stay. Null and empty strings pass through unchanged.
            return string.IsNullOrEmpty(value) ? value : value.Replace("\n", "");
        }
        /// <summary>
        /// Carries the loaded user data and whether it came fresh from the API (true) or from the
        /// local store (false); Configure receives that flag.
        /// </summary>
        private class LoginUserData
        {
            public UserData UserData { get; set; }
            public bool FreshData { get; set; }
        }
    }
}
