/*
 * Builds the in-ride menu from three rows of buttons supplied by the base screen. Each button is
 * wired to an action on the MenuScreenController that this screen adds to its own object in Awake.
 * Most buttons close the menu before running their controller action, while Sensors and Settings
 * push another screen without calling Close. CreateNavigationMap then links the buttons for
 * directional input, using null fallbacks so hidden or removed buttons are skipped.
 */
using System.Collections;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using Sydenor.UI.Menu;
using Sydenor.UI.Menu.Settings;
using PeldaRia.UI;
using UnityEngine;
using static Sydenor.I18n;

namespace Sydenor.UI.Training.Menu
{
    public abstract class MenuScreen : MenuScreenBase<MenuScreenController>
    {
        public MenuButtonView EndRide { get; private set; }

        public MenuButtonView Settings { get; private set; }

        public MenuToggleButtonView Statistics { get; private set; }

        public MenuToggleButtonView FindRider { get; private set; }

        public MenuButtonView Map { get; private set; }

        public MenuButtonView Video { get; private set; }

        public MenuButtonView Sensors { get; private set; }
        
        public MenuButtonView Bt { get; private set; }
        
        public MenuButtonView Volume { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // The controller is added to the same object, which is how its Awake finds this screen
            // with GetComponent. Initialize reads Controller, so it must already be set.
            Controller = AddComponent<MenuScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            var topRowParent = topRow.transform;

            Video = UIRect.Create<MenuButtonView>(topRowParent, "Video");
            Video.SetButtonLabel(Other.Get("menuVideo"));
            Video.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconVideo)));
            // The menu closes before the action runs. The action is null-checked, so an unset
            // action only closes the menu.
            Video.ButtonClickAction = () =>
            {
                Close();
                Controller.VideoAction?.Invoke();
            };

            Map = UIRect.Create<MenuButtonView>(topRowParent, "Map");
            Map.SetButtonLabel(Other.Get("menuMap"));
            Map.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconMap)));
            Map.ButtonClickAction = () =>
            {
                Close();
                Controller.MapAction?.Invoke();
            };

            var middleRowParent = middleRow.transform;

            Statistics = UIRect.Create<MenuToggleButtonView>(middleRowParent, "Statistics");
            Statistics.SetButtonLabel(Other.Get("menuStatistics"));
            Statistics.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconStatistics)));
            Statistics.ButtonClickAction = () =>
            {
                Close();
                Controller.StatisticsAction?.Invoke();
            };

            FindRider = UIRect.Create<MenuToggleButtonView>(middleRowParent, "FindRider");
            FindRider.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconFindRider)));
            FindRider.ButtonClickAction = () =>
            {
                Close();
                Controller.FindRiderAction?.Invoke();
            }; 
            
            var bottomRowParent = bottomRow.transform;

            Sensors = UIRect.Create<MenuButtonView>(bottomRowParent, "Sensors");
            Sensors.SetButtonLabel(Other.Get("menuSensors"));
            Sensors.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconSensors)));
            // These handlers do not call Close, so the menu is not closed before the new screen is
            // pushed.
            Sensors.ButtonClickAction = Controller.ShowSensorSettings;

            Settings = UIRect.Create<MenuButtonView>(bottomRowParent, "Settings");
            Settings.SetButtonLabel(Other.Get("menuSettings"));
            Settings.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconSettings)));
            Settings.ButtonClickAction = Controller.ShowSettings;

            EndRide = UIRect.Create<MenuButtonView>(bottomRowParent, "EndRide");
            EndRide.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconEndRide)));
            EndRide.ButtonClickAction = () =>
            {
                Close();
                Controller.EndRideAction();
            };

            // Lorvavo builds move statistics up a row and sensors, settings and end ride to the
            // middle row, which frees the bottom row for the Bluetooth and volume buttons.
            if (Controller.BuildConfig.IsLorvavoApp)
            {
                Statistics.Parent = topRowParent;
                Sensors.Parent = middleRowParent;
                Settings.Parent = middleRowParent;
                EndRide.Parent = middleRowParent;
                
                Bt = UIRect.Create<MenuButtonView>(bottomRowParent, "Bt");
                Bt.Button.name = "BtButtonView";
                Bt.SetButtonLabel(Other.Get("menuLorvavoBluetooth"));
                Bt.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconTgBt)));
                // Bt and Volume stay null outside Lorvavo builds, and neither is added to the
                // navigation map.
                Bt.ButtonClickAction = MenuScreenControllerBase.Bt;
                
                Volume = UIRect.Create<MenuButtonView>(bottomRowParent, "Volume");
                Volume.Button.name = "VolumeButtonView";
                Volume.SetButtonLabel(Other.Get("menuLorvavoVolume"));
                Volume.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconTgVolume)));
                Volume.ButtonClickAction = MenuScreenControllerBase.Volume;
            }

            FindRider.SetButtonLabel(Other.Get("menuFindRider"));
            EndRide.SetButtonLabel(Other.Get("menuEndRide"));
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so navigation is rebuilt one frame later.
        /// By then FindRider compares equal to null and is left out of the map.
        /// </summary>
        public void RemoveFindRiderButton()
        {
            Destroy(FindRider.gameObject);
            StartCoroutine(UpdateNavigationInNextFrame());
        }
        
        /// <summary>
        /// Does nothing here; MenuScreenMobile overrides it to destroy its lap button.
        /// </summary>
        public virtual void RemoveLapButton()
        {
        }

        IEnumerator UpdateNavigationInNextFrame()
        {
            yield return null;
            UpdateNavigation();
        }
        
        /// <summary>
        /// Video, Map and Statistics join the map only when active, and FindRider only while it
        /// still exists; the other buttons always join. Chained ?? operators pick the nearest
        /// button that exists. For example, with no video or map but FindRider present, Left and
        /// Down from close go to FindRider, and Left from statistics goes back to close.
        /// </summary>
        protected override void CreateNavigationMap()
        {
            base.CreateNavigationMap();

            var closeButton = Navigation.Add(title.CloseButton.ButtonComponent);
            var videoButton = Video.Active? Navigation.Add(Video.Button.ButtonComponent) : null;
            var mapButton = Map.Active? Navigation.Add(Map.Button.ButtonComponent) : null;
            var statisticsButton = Statistics.Active? Navigation.Add(Statistics.Button.ButtonComponent) : null;
            var findRiderButton = FindRider == null? null : Navigation.Add(FindRider.Button.ButtonComponent);
            var sensorsButton = Navigation.Add(Sensors.Button.ButtonComponent);
            var settingsButton = Navigation.Add(Settings.Button.ButtonComponent);
            var endRideButton = Navigation.Add(EndRide.Button.ButtonComponent);

            var topFallback = findRiderButton ?? statisticsButton;
            var anyTopButton = mapButton ?? videoButton ?? topFallback ?? endRideButton;

            var bottomLeftFallback = videoButton ?? mapButton ?? closeButton;
            var bottomRightFallback = mapButton ?? videoButton ?? closeButton;

            var noVideoOrMap = videoButton == null && mapButton == null;
            var statisticsLeftFallback = noVideoOrMap ? closeButton : topFallback;
            var topRightFallback = noVideoOrMap ? closeButton : statisticsButton;

            closeButton
                .Left(anyTopButton)
                .Right(videoButton ?? mapButton ?? statisticsButton)
                .Up(endRideButton)
                .Down(anyTopButton);

            videoButton?.Left(closeButton)
                .Right(mapButton ?? closeButton)
                .Up(closeButton)
                .Down(statisticsButton);

            mapButton?.Left(videoButton ?? closeButton)
                .Right(closeButton)
                .Up(closeButton)
                .Down(topFallback);

            statisticsButton?.Left(statisticsLeftFallback)
                .Right(findRiderButton ?? topRightFallback)
                .Up(bottomLeftFallback)
                .Down(settingsButton);

            findRiderButton?.Left(statisticsButton)
                .Right(topRightFallback)
                .Up(bottomRightFallback)
                .Down(endRideButton);

            // The bottom row wraps: Left from sensors reaches end ride, and Right from end ride
            // returns to sensors. Down from any of these three goes to close, whose Up goes to end
            // ride.
            sensorsButton
                .Left(endRideButton)
                .Right(settingsButton)
                .Up(statisticsButton ?? closeButton)
                .Down(closeButton);

            settingsButton
                .Left(sensorsButton)
                .Right(endRideButton)
                .Up(statisticsButton ?? closeButton)
                .Down(closeButton);

            endRideButton
                .Left(settingsButton)
                .Right(sensorsButton)
                .Up(topFallback ?? closeButton)
                .Down(closeButton);

            // Focus starts on the close button.
            Navigation.Default = closeButton;
        }
    }
}
