/*
 * Runs Facebook sign-in through an in-app web browser screen. SignInWithFacebookAsync creates the
 * screen, subscribes to its token and cancel events, pushes it on the ScreensController and awaits
 * the inherited completion source. Whichever event arrives first sets the result, which also
 * closes the screen.
 */
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Settings;
using Sydenor.UI.LoginFacebookWebBrowser;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.Backend.Login.AuthProvider.Facebook
{
    public class BrowserFacebookAuthProvider : BaseFacebookAuthProvider, IFacebookAuthProvider
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private FacebookOAuthProviderWebScreen facebookWebBrowserScreen;
        private readonly ScreensController screensController;
        
        private static bool IsDebugLoggingEnabled
        {
            get
            {
                return Log.IsDebugEnabled && AppConfig.DebugUserAuth;
            }
        }

        public BrowserFacebookAuthProvider(ScreensController screensController)
        {
            this.screensController = screensController;
        }

        public async Task<FacebookAuthResult> SignInWithFacebookAsync()
        {
            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Try to obtain facebook access token by browser");
            }

            // A new screen is created on each call.
            facebookWebBrowserScreen = UIScreen
                .CreateScreen<FacebookOAuthProviderWebScreen,
                    FacebookOAuthProviderWebScreen,
                    FacebookOAuthProviderWebScreen,
                    FacebookOAuthProviderWebScreen>();
            
            // Handlers are attached before Push, so events raised as soon as the screen is shown
            // are still handled.
            facebookWebBrowserScreen.ScreenController.AccessTokenProvidedEvent += ScreenControllerOnAccessTokenProvidedEvent;
            facebookWebBrowserScreen.UserCanceledEvent += FacebookWebBrowserScreenOnUserCanceledEvent;

            screensController.Push(facebookWebBrowserScreen);
            return await Result.Task;
        }

        /// <summary>
        /// Cancellation completes with a failed result (Success false, empty token).
        /// </summary>
        private void FacebookWebBrowserScreenOnUserCanceledEvent(object sender, System.EventArgs e)
        {
            SetResult(new FacebookAuthResult());
        }

        private void ScreenControllerOnAccessTokenProvidedEvent(object sender, FacebookProviderToken e)
        {
            // A null token, or one with HasError, also produces the failed result.
            if (e == null || e.HasError)
            {
                SetResult(new FacebookAuthResult());
            }
            else
            {
                SetResult(new FacebookAuthResult(e.AccessToken));
            }
        }

        /// <summary>
        /// Closes the screen first if it still exists, then completes the task.
        /// </summary>
        protected override void SetResult(FacebookAuthResult authResult)
        {
            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Facebook access token was obtained with result: {0}", authResult?.Success);
            }

            // IsDestroyed keeps Close from being called on a screen that is already gone.
            if (facebookWebBrowserScreen != null && !facebookWebBrowserScreen.IsDestroyed())
            {
                facebookWebBrowserScreen.Close();
            }

            base.SetResult(authResult);
        }
    }
}
