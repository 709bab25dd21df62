/*
 * Holds the callbacks and flags that the ride menu's buttons act on. Callers set the Action
 * properties, and the screen invokes them after closing itself. The controller also enables or
 * disables the end ride and lap buttons, and opens the sensor and settings screens, adjusting the
 * settings screen to the Race, Workout and ARUnavalailable flags.
 */
using NLog;
using System;
using Sydenor.UI.Device;
using Sydenor.UI.Menu;
using Sydenor.UI.Menu.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Menu
{
    public class MenuScreenController : MenuScreenControllerBase
    {
        private MenuScreen screen;

        public Action EndRideAction { set; get; }
        public Action MapAction { set; get; }
        public Action VideoAction { set; get; }
        public Action StatisticsAction { set; get; }
        public Action FindRiderAction { get; set; }
        public Action LapAction { set; get; }
        public bool Race { set; get; }
        public bool Workout { set; get; }

        public bool ARUnavalailable { set; get; }
        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("training_menu");
            // The screen adds this controller to its own object in Awake, so GetComponent finds it
            // here.
            screen = GetComponent<MenuScreen>();
        }

        public void SetDisabledButtons(bool endRideDisabled = false, bool lapDisabled = false)
        {
            screen.EndRide.Button.ButtonComponent.interactable = !endRideDisabled;
            if (screen is MenuScreenMobile screenMobile)
            {
                // LapButton compares equal to null once RemoveLapButton has destroyed it. In that
                // case only the end ride state is applied.
                if (screenMobile.LapButton == null)
                {
                    return;
                }
                screenMobile.LapButton.Button.ButtonComponent.interactable = !lapDisabled;
            }
        }
        
        public void ShowSensorSettings()
        {
            var screen = PairedDevicesScreenFactory.CreateScreen(BuildConfig.IsLorvavoApp, false);
            ScreensController.Push(screen);
        }

        public void ShowSettings()
        {
            // Language and video player settings are always hidden. Reality level settings are
            // hidden for races and workouts, and ghost rider settings are hidden when AR is
            // unavailable.
            var screen = SettingsScreenBase.CreateScreen();
            screen.HideLanguage();
            if (Race)
            {
                screen.HideRealityLevelSettings();
            }

            if (this.Workout)
            {
                screen.SetWorkoutSpecificSettings();
                screen.HideRealityLevelSettings();
            }
            
            if (ARUnavalailable)
            {
                screen.HideGhostRidersSettings();
            }
            screen.HideVideoPlayersSettings();
            ScreensController.Push(screen);
        }
    }
}
