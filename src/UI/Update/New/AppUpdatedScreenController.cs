/*
 * Controller for the what's-new screen. Awake resolves the user, version and deep link services
 * from the IoC container. On Start it saves ShowAppUpdatedScreen as false in the local user
 * settings. It forwards feature lists to the screen and turns try-button URLs into Uri objects for
 * the deep link processor. When handling deep link messages, it pushes either the workout
 * selection screen or the avatar setup screen, depending on the message type.
 */
using Caliburn.Micro;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.UserProfile.AvatarSetup;
using Sydenor.UI.Workout.SelectWorkout;
using PeldaRia.UI;
using System;
using System.Collections.Generic;

namespace Sydenor.UI.Update.New
{
	public class AppUpdatedScreenController : AppScreenController, IHandle<BaseSydenorDeepLinkMessage>
	{
		private IUserManager userManager;
		private AppVersionManager appVersionManager;
		private DeepLinkProcessor deepLinkProcessor;

		private AppUpdatedScreenBase screen;

		protected override void Awake()
		{
			base.Awake();

			userManager = IoC.Get<IUserManager>();
			appVersionManager = IoC.Get<AppVersionManager>();
			// AppUpdatedScreenBase adds this controller to itself, so the screen is found on the
			// same GameObject.
			screen = GetComponent<AppUpdatedScreenBase>();
			deepLinkProcessor = IoC.Get<DeepLinkProcessor>();
		}

		protected override void Start()
		{
			base.Start();
			SetAppUpdatedScreenDisplayed();
		}

		public void Set(List<FeatureInfo> features)
		{
			screen.Set(features);
		}

		private void SetAppUpdatedScreenDisplayed()
		{
			// This runs from Start, so the flag is cleared as soon as the screen starts, not when
			// it is closed.
			userManager.Save((UserSettingsDataLocal s) => s.ShowAppUpdatedScreen = false);
		}

		public void ProcessDeepLink(string url)
		{
			// new Uri throws UriFormatException for a string that is not an absolute URI.
			// SetFeature only passes non-empty deeplinks.
			deepLinkProcessor.ProcessDeepLink(new Uri(url));
		}

		public void Handle(BaseSydenorDeepLinkMessage message)
		{
			// Message types other than these two fall through the switch and are ignored.
			switch (message)
			{
				case ShowWorkoutsDeepLinkMessage _: ShowWorkouts(); break;
				case ShowGarageDeepLinkMessage _: ShowAvatarSetup(); break;
			}
		}

		public void ShowWorkouts()
		{
			var workouts = UIScreen
				.CreateScreen<
					SelectWorkoutScreenBase,
					SelectWorkoutScreenDesktop,
					SelectWorkoutScreenMobile,
					SelectWorkoutScreenDesktop>();
			ScreensController.Push(workouts);
		}

		public void ShowAvatarSetup()
		{
			var garage = UIScreen
				.CreateScreen<
					AvatarSetupMainScreenBase,
					AvatarSetupMainScreenDesktop,
					AvatarSetupMainScreenMobile,
					AvatarSetupMainScreenDesktop>();
			ScreensController.Push(garage);
		}
	}
}
