/*
 * Runs Sign in with Apple through the AppleAuth plugin and turns its success and error callbacks
 * into an awaited AppleAuthResult. Each call creates a fresh nonce pair, sends the SHA-256 form to
 * Apple and returns the raw form with the credential. The completion source is a field shared with
 * the callbacks. The callbacks are dispatched through appleAuthManager.Update, so UpdateCallbacks
 * must keep being called while a sign-in is pending.
 */
using System.Threading.Tasks;
using AppleAuth;
using AppleAuth.Enums;
using AppleAuth.Interfaces;
using AppleAuth.Native;
using NLog;
using Sydenor.Backend.Firebase;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

namespace Sydenor.Backend.Login.AuthProvider.Apple
{
    /// <summary>
    /// Wraps the callback-based AppleAuth manager in one awaitable result per sign-in call.
    /// </summary>
    public class NativeAppleAuthProvider : IAppleAuthProvider
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private readonly IAppleAuthManager appleAuthManager;
        /// <summary>
        /// Replaced on every sign-in; the callbacks read this field when they fire.
        /// </summary>
        private TaskCompletionSource<AppleAuthResult> result;
        
        /// <summary>
        /// Debug lines need both the NLog debug level and AppConfig.DebugUserAuth.
        /// </summary>
        private static bool IsDebugLoggingEnabled
        {
            get
            {
                return Log.IsDebugEnabled && AppConfig.DebugUserAuth;
            }
        }

        /// <summary>
        /// A new completion source is created for each SignInWithAppleAsync call, so the same
        /// object can be used for repeated attempts.
        /// </summary>
        public NativeAppleAuthProvider()
        {
            // PayloadDeserializer turns the plugin's native payloads into credential objects for
            // the manager.
            var deserializer = new PayloadDeserializer();
            appleAuthManager = new AppleAuthManager(deserializer);
        }

        public async Task<AppleAuthResult> SignInWithAppleAsync()
        {
            // Returns Unsupported without starting a native login.
            if (!AppleAuthManager.IsCurrentPlatformSupported)
            {
                Log.Warn("Sign in with Apple not supported");
                return new AppleAuthResult(SignInWithAppleStatus.Unsupported);
            }
            
            var appleSessionNonce = CreateAppleSessionNonce();
            result = new TaskCompletionSource<AppleAuthResult>();

            // Email and full name are requested; Apple receives only the hashed nonce.
            var loginArgs = new AppleAuthLoginArgs(LoginOptions.IncludeEmail | LoginOptions.IncludeFullName,
                                                   appleSessionNonce.Nonce);
            
            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Try to call native login with apple ID.");
            }

            AppleAuthResult signInResult;

            try
            {
                appleAuthManager.LoginWithAppleId(
                    loginArgs,
                    credential =>
                    {
                        if (IsDebugLoggingEnabled)
                        {
                            Log.Debug("Calling native login with apple ID was successful");
                        }
                        
                        // Any credential that is not an IAppleIDCredential completes as Failed.
                        if (!(credential is IAppleIDCredential appleIdCredential))
                        {
                            Log.Error("Calling native login with apple ID problem: " 
                                      + "Credential is not instance IAppleIDCredential");
                            result.SetResult(new AppleAuthResult(SignInWithAppleStatus.Failed));
                            return;
                        }
                        
                        if (IsDebugLoggingEnabled)
                        {
                            Log.Debug("Try to call firebase method for apple login");
                        }

                        // The raw nonce travels with the tokens, since Apple only saw its SHA-256
                        // hash.
                        result.SetResult(new AppleAuthResult(appleIdCredential.IdentityToken,
                                                             appleIdCredential.AuthorizationCode,
                                                             appleSessionNonce.RawNonce,
                                                             SignInWithAppleStatus.Success));
                    },
                    error =>
                    {
                        // User cancellation is logged at Info and reported as Cancelled; every
                        // other error code becomes Failed.
                        if (error.Code == (int) AuthorizationErrorCode.Canceled)
                        {
                            Log.Info("Sign in with Apple cancelled");
                            result.SetResult(new AppleAuthResult(SignInWithAppleStatus.Cancelled));
                        }
                        else
                        {
                            Log.Error("Sign in with Apple fail " + error.LocalizedDescription);
                            result.SetResult(new AppleAuthResult(SignInWithAppleStatus.Failed));
                        }
                    }
                );
                // Suspends until one of the two callbacks completes result.
                signInResult = await result.Task;
            }
            catch (System.Exception e)
            {
                // Exceptions from starting the login or from awaiting it become a Failed result
                // instead of propagating.
                Log.Error(e, "Apple auth error: " + e.Message);
                signInResult = new AppleAuthResult(SignInWithAppleStatus.Failed);
            }
            return signInResult;
        }

        private static AppleLoginSessionNonce CreateAppleSessionNonce()
        {
            // A random string of 32 characters; only its SHA-256 form goes into the login request.
            var rawNonce = TextUtils.GenerateRandomString(32);
            var nonce = SimpleHasher.GenerateSHA256NonceFromRawNonce(rawNonce);
            return new AppleLoginSessionNonce(nonce, rawNonce);
        }

        /// <summary>
        /// Pumps the AppleAuth manager, so pending login callbacks run here, on the caller's
        /// thread.
        /// </summary>
        public void UpdateCallbacks()
        {
            appleAuthManager.Update();
        }
    }
}
