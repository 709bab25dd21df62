/*
 * Runs the login screen's sign-in flows. Awake resolves services from the IoC container and Start
 * finds the screen view. After that, public entry points log in by stored user id, by email and
 * password, through Facebook or through Apple; others open sign-up or switch language. Each login
 * path first dismisses any reset-password flash message, then awaits the login manager. It sends
 * the result to two analytics channels without awaiting them, and on success passes the logged
 * user to the parent UIController's startup navigation. Monitoring login messages are routed into
 * the email path with rememberMe off.
 */
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Login;
using Sydenor.Backend.Login.AuthProvider;
using Sydenor.Backend.Login.AuthProvider.Apple;
using Sydenor.Backend.Login.AuthProvider.Facebook;
using Sydenor.Backend.Monitoring.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Translation;
using Sydenor.UI.Login.SignUp;
using PeldaRia.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Sydenor.UI.Login
{
	public class LoginScreenController : BaseAuthController, IHandle<MonitoringLoginMessage>
	{
		protected IAnalyticEventManager analyticEventManager;

		private ILoginManager loginManager;

		private AppSettingsManager appSettingsManager;

		private I18n i18n;

		/// <summary>
		/// Taken from I18n in Awake; LanguageChanged indexes into it directly, so dropdown indices
		/// must follow this array's order.
		/// </summary>
		private string[] supportedLangs;

		private LoginScreenBase screen;

		/// <summary>
		/// Set while an Apple sign-in is running so Update can pump its callbacks, and cleared once
		/// the attempt returns or a provider exception is handled.
		/// </summary>
		private IAppleAuthProvider appleAuthProvider;

		/// <summary>
		/// Set at the start of a Facebook sign-in and cleared after the login manager accepts the
		/// token or on exception; a null or failed Facebook result leaves it set.
		/// </summary>
		private IFacebookAuthProvider facebookAuthProvider;

		/// <summary>
		/// Raised at the start of every LoginWithEmail call, before validation;
		/// LoginWithEmailFailed follows on validation failure or exception, while success raises
		/// neither again.
		/// </summary>
		public Action LoginWithEmailStarted;

		public Action LoginWithEmailFailed;

		/// <summary>
		/// Created in Start, so LoginWithEmail must not run before Start.
		/// </summary>
		public LoginInputValidator LoginInputValidator;

		protected override void Awake()
		{
			base.Awake();
			// Tags crash reports raised while this controller is active with the login screen
			// name.
			SetCrashHandlerScreenName("login");
			analyticEventManager = IoC.Get<IAnalyticEventManager>();
			loginManager = IoC.Get<ILoginManager>();
			appSettingsManager = IoC.Get<AppSettingsManager>();
			i18n = I18n.Instance;
			supportedLangs = i18n.SupportedLangs;
		}

		protected override void Start()
		{
			base.Start();
			// Needed by the failed id-login path, which reloads the user list on this screen.
			screen = GetScreen<LoginScreenBase>();
			LoginInputValidator = new LoginInputValidator();
		}

		/// <summary>
		/// Only the native Apple provider needs per-frame callback pumping; the as-cast gives null
		/// for other providers or when no Apple sign-in is active, so nothing runs.
		/// </summary>
		private void Update()
		{
			(appleAuthProvider as NativeAppleAuthProvider)?.UpdateCallbacks();
		}

		/// <summary>
		/// Async void because the handler interface returns void; errors raised inside
		/// LoginWithEmail's try block are handled there.
		/// </summary>
		public async void Handle(MonitoringLoginMessage message)
		{
			await LoginWithEmail(message.username, message.userPassword, false);
		}

		public void ShowSignUp()
		{
			DismissResetPasswordFlashMessage();
			// Android swaps the desktop type for the no-navigation variant; the mobile and Apple
			// TV types are the same in both branches.
			SignupScreenBase signupScreen = ((!BuildConfig.IsAndroid) ? UIScreen.CreateScreen<SignupScreenBase, SignupScreenDesktop, SignupScreenMobile, SignupScreenAppleTV>() : UIScreen.CreateScreen<SignupScreenBase, SignupScreenDesktopNoNavigation, SignupScreenMobile, SignupScreenAppleTV>());
			signupScreen.Controller.Initialize(true);
			ScreensController.Push(signupScreen);
		}

		public async Task LoginWithId(int userId)
		{
			DismissResetPasswordFlashMessage();
			// A null result means the id login failed; this path expects no exception for that
			// case.
			LoggedUserInfo loggedUserInfo = await loginManager.LoginUserById(userId);
			if (loggedUserInfo != null)
			{
				await Task.Delay(1);
				new LoginAnalytics(analyticEventManager).SetType(LoginType.CredentialsLogin, true, LoginAnalytics.LoginResult.IdSuccess).Send().AsyncCall();
				loginAnalyticsEventManager.SendLoginSucceededAsync(AuthType.UserId, loggedUserInfo.Data).AsyncCall();
				FinishLogin(loggedUserInfo);
				return;
			}
			// Refreshes the saved-user list, then shows "loginError: " followed by the translated
			// detail text.
			screen.ReloadUserList();
			new LoginAnalytics(analyticEventManager).SetType(LoginType.CredentialsLogin, false, LoginAnalytics.LoginResult.IdFailed).Send().AsyncCall();
			loginAnalyticsEventManager.SendLoginFailedAsync(AuthType.UserId).AsyncCall();
			ShowErrorFlashMessage(I18n.Other.Get("loginError") + ": " + I18n.Other.Get("loginCanNotLogUserErrorMessage"));
		}

		public async Task LoginWithEmail(string userEmail, string password, bool rememberMe)
		{
			DismissResetPasswordFlashMessage();
			LoginWithEmailStarted?.Invoke();
			// Keys here are the field names the validator checks.
			Dictionary<string, string> fields = new Dictionary<string, string>
			{
				{
					"username",
					userEmail
				},
				{
					"password",
					password
				}
			};
			try
			{
				// Invalid input returns before any login manager call or analytics event, raising
				// only the failure callback.
				if (!LoginInputValidator.ValidateAll(fields))
				{
					LoginWithEmailFailed?.Invoke();
					return;
				}
				// Failures arrive as exceptions and are handled by the catch below.
				LoggedUserInfo loginResult = await loginManager.LoginByPassword(userEmail, password, rememberMe);
				new LoginAnalytics(analyticEventManager).SetType(LoginType.CredentialsLogin, true, LoginAnalytics.LoginResult.CredentialsSuccess).Send().AsyncCall();
				loginAnalyticsEventManager.SendLoginSucceededAsync(AuthType.EmailPass, loginResult.Data).AsyncCall();
				FinishLogin(loginResult);
			}
			catch (Exception e)
			{
				// Every exception from the try block is reported as invalid credentials, including
				// ones thrown by FinishLogin.
				EmailAuthExceptionHandling(e, LoginType.CredentialsLogin);
				new LoginAnalytics(analyticEventManager).SetType(LoginType.CredentialsLogin, false, LoginAnalytics.LoginResult.CredentialsInvalid).Send().AsyncCall();
				loginAnalyticsEventManager.SendLoginFailedAsync(AuthType.EmailPass, e.ToAnalyticReasonMessage()).AsyncCall();
				LoginWithEmailFailed?.Invoke();
			}
		}

		public async Task SingInWithFacebook(bool rememberMe)
		{
			DismissResetPasswordFlashMessage();
			try
			{
				// A new provider is fetched on each attempt, bound to this screen's
				// ScreensController.
				facebookAuthProvider = AuthProviderFactory.GetFacebookAuthProvider(base.ScreensController);
				FacebookAuthResult result = await facebookAuthProvider.SignInWithFacebookAsync();
				// A null or unsuccessful result, which includes user cancellation, is logged and
				// reported, but no error flash message is shown.
				if (result == null || !result.Success)
				{
					log.Info("Facebook login failed");
					new LoginAnalytics(analyticEventManager).SetType(LoginType.Facebook, false, LoginAnalytics.LoginResult.FacebookFailed).Send().AsyncCall();
					loginAnalyticsEventManager.SendLoginFailedAsync(AuthType.Facebook, "Facebook returned a failed result or user canceled operation").AsyncCall();
					return;
				}
				LoggedUserInfo loggedUserInfo = await loginManager.SignInWithFacebook(result.AccessToken, rememberMe);
				facebookAuthProvider = null;
				new LoginAnalytics(analyticEventManager).SetType(LoginType.Facebook, true, LoginAnalytics.LoginResult.FacebookSuccess).Send().AsyncCall();
				loginAnalyticsEventManager.SendLoginSucceededAsync(AuthType.Facebook, loggedUserInfo.Data).AsyncCall();
				FinishLogin(loggedUserInfo);
			}
			catch (Exception ex)
			{
				new LoginAnalytics(analyticEventManager).SetType(LoginType.Facebook, false, LoginAnalytics.LoginResult.FacebookFailed).Send().AsyncCall();
				loginAnalyticsEventManager.SendLoginFailedAsync(AuthType.Facebook, ex.ToAnalyticReasonMessage()).AsyncCall();
				// Analytics are sent first; the override then clears both providers before the
				// base handling runs.
				OAuthProviderExceptionHandling(ex, LoginType.Facebook);
			}
		}

		public async Task SignInWithApple(bool rememberMe)
		{
			DismissResetPasswordFlashMessage();
			try
			{
				appleAuthProvider = AuthProviderFactory.GetAppleAuthProvider();
				AppleAuthResult appleAuth = await appleAuthProvider.SignInWithAppleAsync();
				// Success logs in. Unsupported shows a system-update message when Apple login is
				// supported in principle, otherwise a not-supported message. Other non-cancelled
				// statuses show a generic failure. Cancelled shows nothing.
				if (appleAuth.Status == SignInWithAppleStatus.Success)
				{
					LoggedUserInfo loggedUserInfo = await loginManager.SignInWithApple(appleAuth, rememberMe);
					new LoginAnalytics(analyticEventManager).SetType(LoginType.Apple, true, LoginAnalytics.LoginResult.AppleSuccess).Send().AsyncCall();
					loginAnalyticsEventManager.SendLoginSucceededAsync(AuthType.AppleId, loggedUserInfo.Data).AsyncCall();
					FinishLogin(loggedUserInfo);
				}
				else if (appleAuth.Status == SignInWithAppleStatus.Unsupported)
				{
					string messageKey = (AuthProviderFactory.IsAppleLoginSupported ? "loginWithAppleSystemUpdateNeededErrorMessage" : "signInWithAppleNotSupportedOnPlatformErrorMessage");
					new LoginAnalytics(analyticEventManager).SetType(LoginType.Apple, false, LoginAnalytics.LoginResult.AppleLoginUnsupported).Send().AsyncCall();
					loginAnalyticsEventManager.SendLoginFailedAsync(AuthType.AppleId, "Apple returns status: Unsupported").AsyncCall();
					ShowErrorFlashMessage(I18n.Other.Get(messageKey));
				}
				else if (appleAuth.Status != SignInWithAppleStatus.Cancelled)
				{
					new LoginAnalytics(analyticEventManager).SetType(LoginType.Apple, false, LoginAnalytics.LoginResult.AppleLoginCancelled).Send().AsyncCall();
					loginAnalyticsEventManager.SendLoginFailedAsync(AuthType.AppleId, "Apple returns status: " + appleAuth.Status).AsyncCall();
					ShowErrorFlashMessage(I18n.Other.Get("signInWithAppleFailedErrorMessage"));
				}
				else
				{
					new LoginAnalytics(analyticEventManager).SetType(LoginType.Apple, false, LoginAnalytics.LoginResult.AppleLoginUnknownFail).Send().AsyncCall();
					loginAnalyticsEventManager.SendLoginFailedAsync(AuthType.AppleId, "Apple returns status: Canceled").AsyncCall();
				}
				// Reached after every status branch that returns normally; exceptions clear the
				// provider through the OAuthProviderExceptionHandling override instead.
				appleAuthProvider = null;
			}
			catch (Exception ex)
			{
				new LoginAnalytics(analyticEventManager).SetType(LoginType.Apple, false, LoginAnalytics.LoginResult.AppleLoginUnknownFail).Send().AsyncCall();
				loginAnalyticsEventManager.SendLoginFailedAsync(AuthType.AppleId, ex.ToAnalyticReasonMessage()).AsyncCall();
				OAuthProviderExceptionHandling(ex, LoginType.Apple);
			}
		}

		/// <summary>
		/// Applies the chosen language, persists it in app settings, and announces it on a
		/// background thread. It then re-enters the startup screen with no user. An index outside
		/// supportedLangs throws before any state changes.
		/// </summary>
		public void LanguageChanged(int index)
		{
			DismissResetPasswordFlashMessage();
			string lang = supportedLangs[index];
			i18n.SetLang(lang);
			appSettingsManager.Save(delegate(AppSettingsData s)
			{
				s.Lang = lang;
			});
			messenger.PublishOnBackgroundThread(new BasicSelectedLanguageChangedMessage(lang));
			ReloadLogin();
		}

		/// <summary>
		/// Navigation goes through the nearest UIController above this component in the hierarchy.
		/// </summary>
		private void FinishLogin(LoggedUserInfo info)
		{
			GetComponentInParent<UIController>().NavigateToStartupScreen(info);
		}

		/// <summary>
		/// Clears both providers so Update stops calling into a failed Apple provider and the next
		/// attempt starts from a fresh provider.
		/// </summary>
		protected override void OAuthProviderExceptionHandling(Exception e, LoginType lt)
		{
			appleAuthProvider = null;
			facebookAuthProvider = null;
			base.OAuthProviderExceptionHandling(e, lt);
		}

		/// <summary>
		/// Passing null navigates to the startup screen without a logged user.
		/// </summary>
		private void ReloadLogin()
		{
			GetComponentInParent<UIController>().NavigateToStartupScreen(null);
		}
	}
}
