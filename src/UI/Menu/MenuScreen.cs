/*
 * Builds the main menu: a top row of six fixed entries and a bottom row whose entries depend on
 * the build flag and on whether an external browser may be used, then wires directional navigation
 * between them. Each entry is a MenuButtonView with a localized label, an icon loaded from
 * Resources by path, and a click action that mostly calls the controller. The three browser-backed
 * entries disable their button while the controller's redirect runs and restore its earlier state
 * unless the screen was destroyed in the meantime. CreateNavigationMap, reached through the base
 * Start, null-checks the nodes of entries that were never created.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.Backend.Settings;
using Sydenor.UI.RemoteAnalytics;

namespace Sydenor.UI.Menu
{
    public class MenuScreen : MenuScreenBase<MenuScreenController>
    {
        /// <summary>
        /// Builds Resources paths; for example, IconSensors gives Images/Icons/menu-sensors.
        /// </summary>
        private const string IconsPathFormat = "Images/Icons/{0}";

        private const string IconExit = "menu-exit";
        private const string IconLogout = "menu-logout";
        private const string IconAbout = "menu-about";
        private const string IconLastActivities = "menu-last-activities";
        private const string IconVideo = "menu-video";
        private const string IconInRideSettings = "menu-inride-settings";
        private const string IconSensors = "menu-sensors";
        private const string IconTgBt = "menu-tg-bt";
        private const string IconTgVolume = "menu-tg-volume";
        private const string IconTutorial = "menu-tutorial";
        private const string IconConnectedApps = "menu-connected-apps";
        private const string IconMyProfile = "menu-my-profile";
        private const string IconSubscription = "menu-subscription";

        /// <summary>
        /// Bottom-row entries stay null when their branch is not taken, and CreateNavigationMap
        /// checks for that.
        /// </summary>
        private MenuButtonView sensors;
        private MenuButtonView inRideSettings;
        private MenuButtonView video;
        private MenuButtonView lastActivities;
        private MenuButtonView about;
        private MenuButtonView connectedApps;
        private MenuButtonView myProfile;
        private MenuButtonView subscription;
        private MenuButtonView logout;
        private MenuButtonView exit;
        private MenuButtonView bt;
        private MenuButtonView volume;
        private MenuButtonView tutorial;

        protected override void Awake()
        {
            base.Awake();
            // Controller must be set before Initialize, which binds its methods to the buttons.
            Controller = AddComponent<MenuScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            // The row's HorizontalLayoutGroup places children left to right in creation order, and
            // the navigation map below assumes that order.
            var topRowTransform = topRow.transform;
            sensors = UIRect.Create<MenuButtonView>(topRowTransform, "sensors");
            // Each inner button gets its own object name, so entries can be told apart in the
            // hierarchy.
            sensors.Button.name = "sensorsButtonView";
            sensors.SetButtonLabel(I18n.Other.Get("menuSensors"));
            sensors.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconSensors)));
            // A method group is stored here, and the view calls it through ButtonClickAction on
            // click.
            sensors.ButtonClickAction = Controller.ShowSensors;
            inRideSettings = UIRect.Create<MenuButtonView>(topRowTransform, "inRideSettings");
            inRideSettings.Button.name = "inRideSettingsButtonView";
            inRideSettings.SetButtonLabel(I18n.Other.Get("menuInRideSettings"));
            inRideSettings.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconInRideSettings)));
            inRideSettings.ButtonClickAction = Controller.ShowInrideSettings;
            video = UIRect.Create<MenuButtonView>(topRowTransform, "video");
            video.Button.name = "videoButtonView";
            video.SetButtonLabel(I18n.Other.Get("menuVideo"));
            video.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconVideo)));
            video.ButtonClickAction = Controller.ShowVideo;
            lastActivities = UIRect.Create<MenuButtonView>(topRowTransform, "lastActivities");
            lastActivities.Button.name = "lastActivitiesButtonView";
            lastActivities.SetButtonLabel(I18n.Other.Get("menuLastActivities"));
            lastActivities.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconLastActivities)));
            lastActivities.ButtonClickAction = Controller.ShowLastActivities;
            about = UIRect.Create<MenuButtonView>(topRowTransform, "about");
            about.Button.name = "aboutButtonView";
            about.SetButtonLabel(I18n.Other.Get("menuAbout"));
            about.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconAbout)));
            about.ButtonClickAction = Controller.ShowAbout;
            tutorial = UIRect.Create<MenuButtonView>(topRowTransform, "tutorial");
            tutorial.Button.name = "tutorialButtonView";
            tutorial.SetButtonLabel(I18n.Other.Get("menuStartTutorial"));
            tutorial.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconTutorial)));
            tutorial.ButtonClickAction = Controller.ShowTutorial;

            var bottomRowTransform = bottomRow.transform;
            // Lorvavo builds show Bluetooth and volume in place of profile, connected apps,
            // subscription and logout, so those fields stay null.
            if (Controller.BuildConfig.IsLorvavoApp)
            {
                bt = UIRect.Create<MenuButtonView>(bottomRowTransform, "bt");
                bt.Button.name = "btButtonView";
                bt.SetButtonLabel(I18n.Other.Get("menuLorvavoBluetooth"));
                bt.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconTgBt)));
                // Bt and Volume are static members of MenuScreenControllerBase, unlike the
                // per-instance controller actions above.
                bt.ButtonClickAction = MenuScreenControllerBase.Bt;
                volume = UIRect.Create<MenuButtonView>(bottomRowTransform, "volume");
                volume.Button.name = "volumeButtonView";
                volume.SetButtonLabel(I18n.Other.Get("menuLorvavoVolume"));
                volume.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconTgVolume)));
                volume.ButtonClickAction = MenuScreenControllerBase.Volume;
            }
            else
            {
                // Profile, connected apps and subscription are created only together and only when
                // external browsing is allowed; logout is added either way in this branch.
                if (AppConfig.CanUseExternalBrowser)
                {
                    //MY PROFILE
                    myProfile = UIRect.Create<MenuButtonView>(bottomRowTransform, "myProfile");
                    myProfile.Button.name = "myProfileButtonView";
                    myProfile.SetButtonLabel(I18n.Other.Get("menuMyProfile"));
                    myProfile.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconMyProfile)));
                    // Only these three entries set analytics ids on their buttons.
                    myProfile.Button.GetAnalytics().Init("Menu_MyProfileButton", "MenuScreen_MyProfileButton");
                    myProfile.ButtonClickAction = OnMyProfileClicked;
                    //CONNECTED APPS
                    connectedApps = UIRect.Create<MenuButtonView>(bottomRowTransform, "connectedApps");
                    connectedApps.Button.name = "connectedAppsButtonView";
                    connectedApps.SetButtonLabel(I18n.Other.Get("menuConnectedApps"));
                    connectedApps.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconConnectedApps)));
                    connectedApps.Button.GetAnalytics().Init("Menu_ConnectedAppsButton", "MenuScreen_ConnectedAppsButton");
                    connectedApps.ButtonClickAction = OnConnectedAppsClicked;
                    //SUBSCRIPTION
                    subscription = UIRect.Create<MenuButtonView>(bottomRowTransform, "subscription");
                    subscription.Button.name = "subscriptionButtonView";
                    subscription.SetButtonLabel(I18n.Other.Get("menuSubscription"));
                    subscription.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconSubscription)));
                    subscription.Button.GetAnalytics().Init("Menu_SubscriptionButton", "MenuScreen_SubscriptionButton");
                    subscription.ButtonClickAction = OnSubscriptionClicked;
                }

                logout = UIRect.Create<MenuButtonView>(bottomRowTransform, "logout");
                logout.Button.name = "logoutButtonView";
                logout.SetButtonLabel(I18n.Other.Get("menuLogout"));
                logout.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconLogout)));
                logout.ButtonClickAction = Controller.Logout;
            }

            // Exit is created in every build and is always the last entry of the bottom row.
            exit = UIRect.Create<MenuButtonView>(bottomRowTransform, "exit");
            exit.Button.name = "exitButtonView";
            exit.SetButtonLabel(I18n.Other.Get("menuExit"));
            exit.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, IconExit)));
            exit.ButtonClickAction = MenuScreenController.Exit;
        }

        /// <summary>
        /// The previous Interactable value is saved and restored rather than set to true, so an
        /// already disabled button stays disabled. Disabling it during the await stops repeated
        /// clicks from starting a second redirect.
        /// </summary>
        private async void OnMyProfileClicked()
        {
            var button = myProfile.Button;
            var buttonInteractable = button.Interactable;
            button.Interactable = false;

            await Controller.RedirectToMyProfile();
            
            // The screen can be destroyed while the redirect runs; in that case the button is left
            // alone.
            if (IsDestroyed()) return;

            button.Interactable = buttonInteractable;
        }

        /// <summary>
        /// Uses the same save, disable, await and restore steps as OnMyProfileClicked.
        /// </summary>
        private async void OnConnectedAppsClicked()
        {
            var button = connectedApps.Button;
            var buttonInteractable = button.Interactable;
            button.Interactable = false;

            await Controller.RedirectToConnectedApps();
            
            if (IsDestroyed()) return;

            button.Interactable = buttonInteractable;
        }

        /// <summary>
        /// Uses the same save, disable, await and restore steps as OnMyProfileClicked.
        /// </summary>
        private async void OnSubscriptionClicked()
        {
            var button = subscription.Button;
            var buttonInteractable = button.Interactable;
            button.Interactable = false;

            await Controller.RedirectToSubscription();
            
            if (IsDestroyed()) return;

            button.Interactable = buttonInteractable;
        }

        /// <summary>
        /// Logout and the optional buttons may be absent; a Lorvavo build never creates them, so
        /// their nodes stay null.
        /// </summary>
        protected override void CreateNavigationMap()
        {
            // The base clears the previous map first, so every rebuild starts empty.
            base.CreateNavigationMap();

            var sensorsButton = Navigation.Add(sensors.Button.ButtonComponent);
            var inRideSettingsButton = Navigation.Add(inRideSettings.Button.ButtonComponent);
            var videoButton = Navigation.Add(video.Button.ButtonComponent);
            var lastActivitiesButton = Navigation.Add(lastActivities.Button.ButtonComponent);
            var aboutButton = Navigation.Add(about.Button.ButtonComponent);
            var tutorialButton = Navigation.Add(tutorial.Button.ButtonComponent);
            // A node is registered only for an entry that exists; the others stay null, and the
            // conditional calls below skip them.
            var myProfileButton = myProfile != null ? Navigation.Add(myProfile.Button.ButtonComponent) : null;
            var connectedAppsButton = connectedApps != null ? Navigation.Add(connectedApps.Button.ButtonComponent) : null;
            var subscriptionButton = subscription != null ? Navigation.Add(subscription.Button.ButtonComponent) : null;
            var logoutButton = logout != null ? Navigation.Add(logout.Button.ButtonComponent) : null;
            var exitButton = Navigation.Add(exit.Button.ButtonComponent);
            var closeButton = Navigation.Add(title.CloseButton.ButtonComponent);

            // The top row links left and right, and its last entry leads Right to the close
            // button.
            sensorsButton.Right(inRideSettingsButton);
            inRideSettingsButton.Left(sensorsButton).Right(videoButton);
            videoButton.Left(inRideSettingsButton).Right(lastActivitiesButton);
            lastActivitiesButton.Left(videoButton).Right(aboutButton);
            aboutButton.Left(lastActivitiesButton).Right(tutorialButton);
            tutorialButton.Left(aboutButton).Right(closeButton);

            // With all five entries present, the bottom chain runs profile, connected apps,
            // subscription, logout, exit.
            myProfileButton?.Right(connectedAppsButton);
            connectedAppsButton?.Left(myProfileButton).Right(subscriptionButton);
            subscriptionButton?.Left(connectedAppsButton).Right(logoutButton);
            logoutButton?.Left(subscriptionButton).Right(exitButton);
            exitButton.Left(logoutButton);

            // A non-null profile means connected apps and subscription exist too, since they are
            // created together, and logout as well, since it is in the same branch; this justifies
            // the unguarded calls in this block.
            if (myProfileButton != null)
            {
                // Six top entries sit over five bottom ones, so each goes Down to the bottom entry
                // roughly beneath it; sensors and in-ride settings both lead to profile.
                sensorsButton.Down(myProfileButton).Up(closeButton);
                inRideSettingsButton.Down(myProfileButton).Up(closeButton);
                videoButton.Down(connectedAppsButton).Up(closeButton);
                lastActivitiesButton.Down(subscriptionButton).Up(closeButton);
                aboutButton.Down(logoutButton).Up(closeButton);
                tutorialButton.Down(exitButton).Up(closeButton);

                // Up from the bottom row returns to one top entry each; profile goes back to
                // in-ride settings, not sensors.
                myProfileButton.Up(inRideSettingsButton);
                connectedAppsButton.Up(videoButton);
                subscriptionButton.Up(lastActivitiesButton);
                logoutButton.Up(aboutButton);
                exitButton.Up(tutorialButton);
            }
            else
            {
                // Without the profile group, the bottom row holds at most logout and exit, so the
                // left three entries go Down to logout and the right three to exit.
                sensorsButton.Down(logoutButton).Up(closeButton);
                inRideSettingsButton.Down(logoutButton).Up(closeButton);
                videoButton.Down(logoutButton).Up(closeButton);
                lastActivitiesButton.Down(exitButton).Up(closeButton);
                aboutButton.Down(exitButton).Up(closeButton);
                tutorialButton.Down(exitButton).Up(closeButton);

                // Logout is null when IsLorvavoApp is true, while exit always exists.
                logoutButton?.Up(videoButton);
                exitButton.Up(lastActivitiesButton);
            }

            // Close sits to the right of tutorial, so both Left and Down from close lead back to
            // it.
            closeButton.Left(tutorialButton).Down(tutorialButton);

            Navigation.Default = closeButton;
        }
    }
}
