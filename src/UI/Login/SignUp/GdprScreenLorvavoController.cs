/*
 * Decides at startup whether to sign in straight through the TG service or to check the user's
 * email first, and drives the waiting, error and navigation steps for each path. Awake resolves
 * the login manager, user store and TgManager from the IoC container. Start then fetches the
 * screen and either runs CheckAndProcessLogin or shows one of the invalid-state dialogs. The login
 * path requests an OAuth2 token from TgManager, trades it for a login through the login manager,
 * closes the screen and hands the login to the parent UIController. Every async step rechecks
 * IsDestroyed after awaiting, so a closed screen is not touched.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Login;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Login.SignUp
{
	public class GdprScreenLorvavoController : AppScreenController
	{
		private ILoginManager loginManager;
		private GdprScreenLorvavo screen;
		private UserDao userDao;
		private TgManager tgManager;

		protected override void Awake()
		{
			base.Awake();
			loginManager = Caliburn.Micro.IoC.Get<ILoginManager>();
			userDao = Caliburn.Micro.IoC.Get<UserDao>();
			tgManager = Caliburn.Micro.IoC.Get<TgManager>();
		}

		protected override void Start()
		{
			base.Start();
			screen = GetScreen<GdprScreenLorvavo>();
			// CanStartApp is a static check; when it fails, no login is attempted and the user
			// only sees a dialog chosen by ShowInvalidDialog.
			if (TgManager.CanStartApp())
			{
				CheckAndProcessLogin();
			}
			else
			{
				ShowInvalidDialog();
			}
		}

		public async Task LoginAndNavigateAsync()
		{
			screen.ShowWaitingScreen();
			try
			{
				OAuth2Token tgToken;
				// The first stored user, if any, picks the token request: a saved-user request
				// when one exists, a fresh OAuth request otherwise.
				var user = userDao.GetAll().FirstOrDefault();
				if (user == null)
				{
					tgToken = await tgManager.RequestOAuth();
				}
				else
				{
					tgToken = await tgManager.RequestSavedUserOAuth(user);
				}
				// The component can be destroyed while awaiting, so each await is followed by this
				// check before the screen is used again.
				if (IsDestroyed)
				{
					return;
				}
				if (tgToken == null)
				{
					// A null token becomes a BackendException, so the catch below reports it
					// through the loginError message with this text appended.
					throw new BackendException("Request TG token failed, null response");
				}
				var login = await loginManager.SignInWithTg(tgToken);
				if (IsDestroyed)
				{
					return;
				}
				screen.Close();
				GetComponentInParent<UIController>().NavigateToStartupScreen(login);
			}
			catch (Exception e)
			{
				LorvavoLoginExceptionHandling(e);
			}
			finally
			{
				// The waiting screen is hidden on success and on failure alike, but not once the
				// component is destroyed.
				if (!IsDestroyed)
				{
					screen.HideWaitingScreen();
				}
			}
		}

		public void NavigateToLoginScreen()
		{
			var loginScreenLorvavo = PeldaRia.UI.UIRect.Create<LoginScreenLorvavo>();
			GetComponentInParent<ScreensController>().Push(loginScreenLorvavo);
		}

		private void ShowInvalidDialog()
		{
			// The checks run in priority order and at most one dialog appears; if all three
			// conditions pass, nothing is shown.
			if (TgManager.IsB2BGuest() && !TgManager.TgSubscriptionStatus.SubscriptionActive)
			{
				screen.DisplayInvalidGuestSubscriptionDialog();
			}
			else if (!TgManager.IsUserValid())
			{
				screen.DisplayInvalidUserDialog();
			}
			else if (!TgManager.IsLoginValid())
			{
				screen.DisplayInvalidLoginDialog(TgManager.TgSubscriptionStatus.TgLoginStatus);
			}
		}

		private void CheckAndProcessLogin()
		{
			// FirstOrDefault yields the default Id when the store is empty, so this test is false
			// when no user is stored. For example, an empty store and a non-guest user lead to the
			// email check, while a B2B guest always goes straight to the token login.
			if (userDao.GetAll().Select(data => data.Id).FirstOrDefault() > 0 || TgManager.IsB2BGuest())
			{
				LoginAndNavigateAsync().AsyncCall();
			}
			else
			{
				CheckUserEmailAsync().AsyncCall();
			}
		}

		private async Task CheckUserEmailAsync()
		{
			screen.ShowWaitingScreen();
			bool isUserLoginValid;
			try
			{
				isUserLoginValid = await loginManager.CheckUserEmailAsync(TgManager.UserEmail());
				if (IsDestroyed)
				{
					return;
				}
			}
			catch (Exception e)
			{
				log.Error(e, "Unable to reach API to CheckUserEmailAsync");
				if (IsDestroyed)
				{
					return;
				}
				// A failed API call is treated like an unknown email: after this message, the
				// new-account view is shown.
				FlashMessageFactory.CreateError(I18n.General.Get("internetConnectionError"), global::PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom).Show();
				isUserLoginValid = false;
			}
			screen.HideWaitingScreen();
			
			// A known email does not log in at once; it only wires the login button to start the
			// token login on click.
			if(isUserLoginValid)
			{
				screen.LoginButton.OnClick.AddListener(() =>
				{
					LoginAndNavigateAsync().AsyncCall();
				});
			}
			else
			{
				screen.ShowNewAccountView(TgManager.UserName(), TgManager.UserEmail());
			}
		}

		private static void LorvavoLoginExceptionHandling(Exception e)
		{
			// The first matching case wins, and any exception type not listed here falls through
			// without a message.
			switch (e)
			{
				case OAuth2InvalidClientException _:
				case OAuth2InvalidGrantException _:
					ShowErrorFlashMessage(I18n.Other.Get("loginInvalidAppVersion"));
					break;
				case ApiWrongResponseException _:
					ShowErrorFlashMessage(I18n.General.Get("lorvavoAuthRequestFailedMessage"));
					break;
				case ApiNetworkException networkException:
					ShowErrorFlashMessage(I18n.General.Get("internetConnectionError") + " (" + networkException.Message + ")");
					break;
				case BackendException _:
					ShowErrorFlashMessage(I18n.Other.Get("loginError") + ": " + e.Message);
					break;
			}
		}

		private static void ShowErrorFlashMessage(string text)
		{
			FlashMessageFactory.CreateError(text, global::PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom).Show();
		}
	}
}
