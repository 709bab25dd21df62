/*
 * Menu screen controller whose public methods each open one destination. Most of them build a
 * screen and push it on ScreensController. ShowTutorial starts tutorials on the dashboard
 * controller it finds among its children, and the three Redirect methods open web pages. The URL
 * provider is resolved in Awake and read by the Redirect methods, so those methods need Awake to
 * have run. Logout hands off to the parent UIController, and Exit quits the application.
 */
using Caliburn.Micro;
using fastJSON;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.LorvaVo;
using Sydenor.UI.Activity;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard;
using Sydenor.UI.Device;
using Sydenor.UI.Login;
using Sydenor.UI.Menu.Activity;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Video;
using Sydenor.Utils;
using PeldaRia.UI;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace Sydenor.UI.Menu
{
	public class MenuScreenController : MenuScreenControllerBase
	{
		private SydenorComUrlProvider urlProvider;

		protected override void Awake()
		{
			base.Awake();

			// Resolved from the Caliburn.Micro IoC container; the Redirect methods depend on it
			// being set here, and the next line names this screen "dashboard_menu" for the crash
			// handler.
			urlProvider = IoC.Get<SydenorComUrlProvider>();
			SetCrashHandlerScreenName("dashboard_menu");
		}

		public void ShowSensors()
		{
			// The factory receives the build flag as its only argument.
			ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(BuildConfig.IsLorvavoApp));
		}

		public void ShowInrideSettings()
		{
			SettingsScreenBase screen = SettingsScreenBase.CreateScreen();
			ScreensController.Push(screen);
		}

		public void ShowVideo()
		{
			VideoManagerScreenBase screen = VideoManagerScreenBase.CreateScreen();
			ScreensController.Push(screen);
		}

		public void ShowLastActivities()
		{
			LastActivitiesScreenBase screen = UIScreen.CreateScreen<
				LastActivitiesScreenBase,
				LastActivitiesScreenDesktop,
				LastActivitiesScreenMobile,
				LastActivitiesScreenAppleTv>();
			ScreensController.Push(screen);
		}

		public void ShowTutorial()
		{
			// Show dashboard tutorial first
			DashboardScreenController dashboardScreenController = ScreensController.GetComponentInChildren<Dashboard.DashboardScreenController>(true);

			if (dashboardScreenController == null)
				return;

			dashboardScreenController.StartDashboardTutorial();
			dashboardScreenController.StartTrainingTutorial().AsyncCall();
		}

		public void ShowAbout()
		{
			AboutScreenBase screen;
			// Builds with the flag set always use AboutScreenAppleTv; other builds let
			// UIScreen.CreateScreen choose among the four variants.
			if (BuildConfig.IsLorvavoApp)
				screen = UIRect.Create<AboutScreenAppleTv>();
			else
				screen = UIScreen.CreateScreen<
					AboutScreenBase,
					AboutScreenDesktop,
					AboutScreenMobile,
					AboutScreenAppleTv>();
			ScreensController.Push(screen);
		}

		public void Logout()
		{
			GetComponentInParent<UIController>().Logout();
		}

		public async Task RedirectToMyProfile()
		{
			try
			{
				// Fetching the authenticated link is awaited. Any exception, whether from that
				// call or from opening the link, lands in the catch, which opens the public page
				// instead. If the controller was destroyed while waiting, nothing is opened.
				Uri accountCenterUrl = await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.Account);
				if (IsDestroyed)
					return;

				UIUtils.OpenUrl(accountCenterUrl);
			}
			catch
			{
				UIUtils.OpenUrl(urlProvider.GetPublicUrl(SydenorComPublicUrl.Account));
			}
		}

		public async Task RedirectToConnectedApps()
		{
			try
			{
				// Same pattern as RedirectToMyProfile, for the connected apps page.
				Uri url = await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.ConnectedApps);
				if (IsDestroyed)
					return;

				UIUtils.OpenUrl(url);
			}
			catch
			{
				UIUtils.OpenUrl(urlProvider.GetPublicUrl(SydenorComPublicUrl.ConnectedApps));
			}
		}

		public async Task RedirectToSubscription()
		{
			try
			{
				// Same pattern again, for the subscription page.
				Uri url = await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.Subscription);
				if (IsDestroyed)
					return;

				UIUtils.OpenUrl(url);
			}
			catch
			{
				UIUtils.OpenUrl(urlProvider.GetPublicUrl(SydenorComPublicUrl.Subscription));
			}
		}

		public static void Exit()
		{
			ApplicationUtils.Quit();
		}
	}
}
