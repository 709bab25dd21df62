/*
 * Receives the token result from the Google sign-in web view and only logs it: the three error
 * fields on failure, or two info lines on success that leave out the token values.
 */
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.LoginGoogleWebBrowser
{
    /// <summary>
    /// Controlador für den WebBrowser
    /// </summary>
    public class GoogleOAuthProviderScreenController : AppScreenController
    {
        public void AccessTokenProvidedEvent(object sender, GoogleProviderToken e)
        {
            if (e.HasError)
            {
                log.Error("Google login error: " + e.Error + "/" + e.ErrorReason + "/" + e.ErrorDescription);
            }
            else
            {
                log.Info("Google access token received");
                log.Info("Google Id-token received");
            }
        }
    }
}
