/*
 * Signs users in or up through Firebase Authentication with Apple, Facebook, custom-token or
 * email/password credentials and turns the signed-in user into an OAuth2 access token. The
 * constructor starts an initialisation task that fetches the Firebase app and caches its auth
 * instance. Every sign-in method first awaits CheckInitAsync, which throws FirebaseInitException
 * unless the app provider reports Initialized. A successful sign-in passes the user through
 * FirebaseTokenAsync, which checks it, remembers it and calls Refresh for a new ID token.
 * HandleAuthException maps errors from these calls to localised BackendException messages.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Firebase;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Firebase.Exceptions;
using Sydenor.Backend.Login;
using Sydenor.Backend.Utils.Threading;
using Firebase.Auth;
using NLog;
using Sydenor.Utils.Threading;
using PeldaRia.Logging;

namespace Sydenor.Backend.Firebase
{
    /// <summary>
    /// Firebase implementation for authentication.
    /// </summary>
    public class FirebaseAuthAdapter : IAuthAdapter
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private const string AppleProviderId = "apple.com";

        private readonly IFirebaseAppProvider firebaseAppProvider;
        private FirebaseAuth firebaseAuth;
        /// <summary>
        /// Set by each successful sign-in and cleared by SignOut; Refresh reads it and returns an
        /// empty token while it is null.
        /// </summary>
        private FirebaseUser lastLoggedFirebaseUser;
        /// <summary>
        /// The constructor starts it without awaiting; CheckInitAsync waits on it if it is still
        /// running.
        /// </summary>
        private readonly OnlyOneTask<FirebaseAuth> initTask;

        /// <summary>
        /// Debug lines are written only when the logger has debug level on and the app config
        /// enables either auth or Firebase debugging.
        /// </summary>
        private static bool IsDebugLoggingEnabled =>
            Log.IsDebugEnabled && (Settings.AppConfig.DebugUserAuth || Settings.AppConfig.DebugFirebase);
        
        public FirebaseAuthAdapter(IFirebaseAppProvider firebaseAppProvider)
        {
            this.firebaseAppProvider = firebaseAppProvider ?? throw new ArgumentNullException(nameof(firebaseAppProvider));
            this.initTask = new OnlyOneTask<FirebaseAuth>(InitAsync);
            // Initialisation starts here without blocking construction; its outcome is checked
            // later by CheckInitAsync through the provider's status.
            this.initTask.GetOrInvokeAsync().AsyncCall();
        }

        private async Task<FirebaseAuth> InitAsync()
        {
            // Sets the cached field as a side effect; CheckInitAsync treats a non-null value as
            // ready and skips waiting.
            firebaseAuth = FirebaseAuth.GetAuth(await firebaseAppProvider.GetFirebaseAppAsync());
            return firebaseAuth;
        }

        public async Task<OAuth2Token> SignInByAppleTokensAsync(byte[] identityToken, byte[] authorizationCode, string rawNonce)
        {
            await CheckInitAsync();

            // The identity token and authorization code arrive as bytes and are decoded as UTF-8;
            // the raw nonce is passed alongside them to build the Apple credential.
            var credential = OAuthProvider.GetCredential(AppleProviderId, System.Text.Encoding.UTF8.GetString(identityToken), rawNonce, System.Text.Encoding.UTF8.GetString(authorizationCode));
            // The credential is disposed whether sign-in succeeds or throws, if its type
            // implements IDisposable.
            try
            {
                var user = await firebaseAuth.SignInWithCredentialAsync(credential);
                return await FirebaseTokenAsync(user);
            }
            finally
            {
                (credential as IDisposable)?.Dispose();
            }
        }

        public async Task<OAuth2Token> LoginByCustomTokenAsync(string customToken)
        {
            await CheckInitAsync();

            // Custom tokens reach this method from FirebaseUserPersistService.GetRestoredUser
            // after a persisted session is restored.
            var user = await firebaseAuth.SignInWithCustomTokenAsync(customToken);
            return await FirebaseTokenAsync(user);
        }

        public async Task<OAuth2Token> SignInByFacebookTokenAsync(string accessToken)
        {
            await CheckInitAsync();

            var credential = FacebookAuthProvider.GetCredential(accessToken);
            try
            {
                var user = await firebaseAuth.SignInWithCredentialAsync(credential);
                return await FirebaseTokenAsync(user);
            }
            finally
            {
                (credential as IDisposable)?.Dispose();
            }
        }

        public async Task<OAuth2Token> LoginByUserCredentialsAsync(string email, string password)
        {
            await CheckInitAsync();

            var user = await firebaseAuth.SignInWithEmailAndPasswordAsync(email, password);
            return await FirebaseTokenAsync(user);
        }

        public async Task<OAuth2Token> SignUpByUserCredentialsAsync(string user, string password)
        {
            await CheckInitAsync();

            // Creates a new account; Firebase reports an address that is already registered as
            // EmailAlreadyInUse, which GetLocalizedErrorMessage turns into the already-a-user
            // message.
            var firebaseUser = await firebaseAuth.CreateUserWithEmailAndPasswordAsync(user, password);
            return await FirebaseTokenAsync(firebaseUser);
        }

        public void SignOut()
        {
            // Firebase's SignOut runs only when the app is initialised and a user is signed in, so
            // calling this early or twice does nothing there; the remembered user is cleared in
            // every case.
            if (firebaseAppProvider.InitializeStatus == FirebaseInitStatus.Initialized)
            {
                if (firebaseAuth?.CurrentUser != null)
                {
                    firebaseAuth.SignOut();
                }
            }

            lastLoggedFirebaseUser = null;
        }

        /// <summary>
        /// Null or anonymous users are rejected as InvalidCredential and users without an email as
        /// MissingEmail, both before the user is remembered. For example, a Facebook login whose
        /// account has no email throws here, and a later Refresh still uses the previous user.
        /// </summary>
        private async Task<OAuth2Token> FirebaseTokenAsync(FirebaseUser user)
        {
            if (user == null || user.IsAnonymous)
            {
                throw new FirebaseException((int)AuthError.InvalidCredential);
            }

            if (string.IsNullOrEmpty(user.Email))
            {
                throw new FirebaseException((int)AuthError.MissingEmail);
            }

            lastLoggedFirebaseUser = user;

            return await Refresh();
        }

        public Exception HandleAuthException(Exception ex, AuthType authType)
        {
            // Unwraps an aggregate to its first Firebase error, then picks a message.
            // Initialisation failures get the init message, Firebase errors go through
            // GetLocalizedErrorMessage and anything else gets the generic sign-in text. The
            // BackendException is returned, not thrown.
            if (ex is AggregateException ae)
            {
                // Flatten collapses nested aggregates, so a FirebaseException at any depth is
                // found. If none is found, ex stays the aggregate and reaches the generic branch
                // at the end.
                if (ae.Flatten().InnerExceptions.FirstOrDefault(exception => exception is FirebaseException) is FirebaseException firebaseException)
                {
                    ex = firebaseException;
                }
            }

            if (ex is FirebaseInitException firebaseInitException)
            {
                Log.Warn(firebaseInitException, "{0} Sign in/up error, Firebase not initialized: {1}, {2}", nameof(FirebaseAuthAdapter), firebaseInitException.InitStatus, firebaseInitException.Message);
                return new BackendException(I18n.Other.Get("firebaseInitializationError"), firebaseInitException);
            }

            if (ex is FirebaseException firebaseException1)
            {
                // Placeholder {2} shows the code cast to AuthError for a readable name and {1}
                // shows its numeric value.
                Log.Warn(firebaseException1, "{0} Sign in/up error: {2} ({1}), {3}", nameof(FirebaseAuthAdapter), firebaseException1.ErrorCode, (AuthError)firebaseException1.ErrorCode, firebaseException1.Message);
                return new BackendException(GetLocalizedErrorMessage(firebaseException1.ErrorCode, authType), firebaseException1);
            }

            Log.Warn(ex, "{0} Sign in/up error: {1}", nameof(FirebaseAuthAdapter), ex.Message);
            return new BackendException(I18n.Other.Get("firebaseSignInError"), ex);
        }


        //https://firebase.google.com/docs/reference/unity/group/error-code#group___error_code_Auth_ErrorCodes_AccountExistsWithDifferentCredentials
        private static string GetLocalizedErrorMessage(int firebaseErrorCode, AuthType authType)
        {
            // Groups Firebase auth errors into user-facing messages. For example,
            // EmailAlreadyInUse during an EmailPass sign-up picks the email-and-password text,
            // while the same code from Apple or Facebook picks the other-provider text; both are
            // filled with the configured web address. Unlisted codes fall back to the generic
            // sign-in error.
            switch ((AuthError)firebaseErrorCode)
            {
                case AuthError.AccountExistsWithDifferentCredentials:
                case AuthError.EmailAlreadyInUse:
                    return I18n.Other.Get(authType == AuthType.EmailPass ? "signupAlreadySydenorUserByEmailAndPass" : "signupAlreadySydenorUserByOtherProvider", Settings.AppConfig.MyWeb);

                case AuthError.InvalidCredential:
                case AuthError.WrongPassword:
                case AuthError.UserNotFound:
                    return I18n.Other.Get("loginInvalidEmailOrPasswordError");

                case AuthError.InvalidEmail:
                    return I18n.Other.Get("signupEmailOnlyFieldError");

                case AuthError.WeakPassword:
                    return I18n.Other.Get("shortPasswordErrorMessage");

                case AuthError.UserDisabled:
                    return I18n.Other.Get("LoginUserDisabledErrorMessage");

                case AuthError.TooManyRequests:
                    return I18n.Other.Get("LoginTooManyAttemptsErrorMessage");

                case AuthError.MissingEmail:
                    // MissingEmail comes from FirebaseTokenAsync, and its message names the
                    // provider through GetAuthTypeCaption.
                    return I18n.Other.Get("signupSocialProviderWithoutEmailErrorMessage", GetAuthTypeCaption(authType));

                default:
                    return I18n.Other.Get("firebaseSignInError");
            }
        }

        /// <summary>
        /// UserId and EmailPass share one caption; a type with no case here shows its enum name.
        /// </summary>
        private static string GetAuthTypeCaption(AuthType authType)
        {
            switch (authType)
            {
                case AuthType.UserId:
                case AuthType.EmailPass:
                    return I18n.Other.Get("authByEmailAndPassCaption");

                case AuthType.AppleId:
                    return I18n.Other.Get("authByAppleIdCaption");

                case AuthType.Facebook:
                    return I18n.Other.Get("authByFacebookCaption");

                case AuthType.Lorvavo:
                    return I18n.Other.Get("authByLorvavoCaption");

                default:
                    return authType.ToString();
            }
        }

        public async Task<OAuth2Token> Refresh()
        {
            // With no remembered user it logs a warning and returns an empty token instead of
            // throwing, so FirebaseUserPersistService.Refresh sees no error in that case.
            if (lastLoggedFirebaseUser == null)
            {
                Log.Warn("Firebase does not have any logged user, cannot execute user refresh");
                return new OAuth2Token();
            }

            // forceRefresh asks Firebase for a new ID token rather than a cached one.
            var token = await lastLoggedFirebaseUser.TokenAsync(forceRefresh: true);
            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Firebase user was refreshed");
            }

            return new OAuth2Token { AccessToken = token };
        }

        private async Task CheckInitAsync()
        {
            // Fast path once the auth instance is cached. Otherwise it waits for a running init
            // and then decides by the provider's status, not by the field, whether to throw.
            if (firebaseAuth != null)
            {
                return;
            }

            await initTask.AwaitIfRunningAsync();
            if (firebaseAppProvider.InitializeStatus != FirebaseInitStatus.Initialized)
            {
                throw new FirebaseInitException(firebaseAppProvider.InitializeStatus, message: $"{nameof(FirebaseAuthAdapter)} cannot be initialized.");
            }
        }
    }
}
