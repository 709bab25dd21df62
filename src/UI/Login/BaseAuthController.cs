/*
 * Shared base for login screen controllers that turns authentication failures into localized flash
 * messages at the bottom of the screen and opens the public password-reset page.
 * EmailAuthExceptionHandling deals with OAuth2 invalid-client and invalid-grant errors itself and
 * passes every other exception to the overridable OAuthProviderExceptionHandling. The persistent
 * password-reset message is kept in a field, so ForgottenPassword or a subclass can later hide it
 * through DismissResetPasswordFlashMessage. Other error messages are shown and never stored.
 */
using AppleAuth;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Login.Analytics;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Utils;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.LoginGoogleWebBrowser;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils;
using System;

namespace Sydenor.UI.Login {
    public class BaseAuthController : AppScreenController
    {
        protected ILoginAnalyticsEventManager loginAnalyticsEventManager;

        /// <summary>
        /// Display time for messages from ShowErrorFlashMessage; the password-reset messages pass 0
        /// instead.
        /// </summary>
        private const float ErrorMessageTimeoutSeconds = 12.0f;

        private SydenorComUrlProvider urlProvider;
        private UIFlashMessage resetPasswordFlashMessage;

        /// <summary>
        /// Resolves both services from the IoC container, and urlProvider must be set before
        /// ForgottenPassword can open the reset page.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            urlProvider = IoC.Get<SydenorComUrlProvider>();
            loginAnalyticsEventManager = IoC.Get<ILoginAnalyticsEventManager>();
        }

        /// <summary>
        /// Hides the stored reset message once and clears the field, so later calls do nothing.
        /// </summary>
        protected void DismissResetPasswordFlashMessage() {
            if (resetPasswordFlashMessage == null) {
                return;
            }
            resetPasswordFlashMessage.Hide();
            resetPasswordFlashMessage = null;
        }

        /// <summary>
        /// The type checks run in order, so an exception that matches more than one branch gets the
        /// first branch's message. Only the fallback branch logs. Backend errors append e.Message,
        /// while the fallback shows only the sign-up or login error, chosen by lt.
        /// </summary>
        protected virtual void OAuthProviderExceptionHandling(Exception e, LoginType lt) {
            if (e is ApiNetworkException) {
                ShowErrorFlashMessage(I18n.General.Get("internetConnectionError") ?? "");
            } else if (e is BackendException) {
                ShowErrorFlashMessage(I18n.Other.Get(lt == LoginType.CredentialsSignUp ? "signupError" : "loginError") + ": " + e.Message);
            } else {
                log.Warn(e, "AuthProvider for {0} finished by error: {1}", lt, e.Message);
                ShowErrorFlashMessage(I18n.Other.Get(lt == LoginType.CredentialsSignUp ? "signupError" : "loginError"));
            }
        }

        /// <summary>
        /// This is also the button action of the reset-required message, so clicking that button
        /// hides the message before the page opens.
        /// </summary>
        public void ForgottenPassword() {
            DismissResetPasswordFlashMessage();
            UIUtils.OpenUrl(urlProvider.GetPublicUrl(SydenorComPublicUrl.PasswordReset));
        }

        protected void EmailAuthExceptionHandling(Exception e, LoginType lt) {
            if (e is OAuth2InvalidClientException) {
                ShowErrorFlashMessage(I18n.Other.Get("loginInvalidAppVersion"));
            } else if (e is OAuth2InvalidGrantException invalidGrantException) {
                if (invalidGrantException.PasswordResetRequired) {
                    // On tvOS the message has no action button and its hide button is hidden, so
                    // it shows only text.
                    if (AppConfig.TvOsOrEditorTvOs) {
                        resetPasswordFlashMessage =
                            FlashMessageFactory.CreateError(
                            I18n.Other.Get("passwordResetRequiredAppleTv")
                            , FlashMessageLocation.Bottom
                            , 0);
                        resetPasswordFlashMessage.HideButton.Hidden = true;
                        resetPasswordFlashMessage.Show();
                    } else {

                        resetPasswordFlashMessage =
                            FlashMessageFactory.CreateActionMessage(
                                text: I18n.Other.Get("passwordResetRequired")
                                , buttonText: I18n.Other.Get("passwordResetButtonText")
                                , buttonAction: ForgottenPassword
                                , location: FlashMessageLocation.Bottom
                                , timeout: 0);
                                resetPasswordFlashMessage.Type = FlashMessageType.Error;
                                FlashMessageFactory.SetStyle(resetPasswordFlashMessage);
                                resetPasswordFlashMessage.Show();
                    }
                } else {
                    ShowErrorFlashMessage(I18n.Other.Get("loginInvalidEmailOrPasswordError"));
                }
            } else {
                // Anything that is not an OAuth2 invalid-client or invalid-grant error falls
                // through to the shared handling.
                OAuthProviderExceptionHandling(e, lt);
            }
        }

        protected static void ShowErrorFlashMessage(string text) {
            FlashMessageFactory.CreateError(text,
                FlashMessageLocation.Bottom,
            ErrorMessageTimeoutSeconds).Show();
        }
    }
}
