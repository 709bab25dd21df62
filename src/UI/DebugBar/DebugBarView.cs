/*
 * A debug overlay strip that shows runtime readings (fps, memory, lags, quality, video or career
 * text) at a height of 15 and grows to 60 to reveal a row of test buttons when tapped. Awake adds
 * a DebugBarViewController component, and Initialize wires several of its methods to buttons and
 * the slider, so that component must exist before Initialize runs. Outside code pushes text
 * through the Set methods and subscribes to the public Action properties, which fire only after
 * the bar has collapsed. LayoutChildren positions every child and must lay the buttons out in
 * chain order.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.DebugBar
{
    public class DebugBarView : UIView
    {
        
        /// <summary>
        /// Created in Awake and used by Initialize as the target for the notification, simulator,
        /// career level and both product news buttons, plus the slider's value listener.
        /// </summary>
        private DebugBarViewController controller;
        
        private const int CompactDebugBarHeight = 15;
        /// <summary>
        /// 15 * 4 = 60, the expanded height, which leaves room under the compact strip for the
        /// button row.
        /// </summary>
        private const int FullDebugBarHeight = CompactDebugBarHeight * 4;

        UILabel careerInfoLabel;
        UILabel fpsLabel;
        UILabel qualityModeLabel, qualityLabel;
        UILabel memoryLabel, lagsLabel, videoStatus;
        UILabel realityLevelModifiedLabel, routeDistanceModifiedLabel;
        UIView lowMemoryWarningView;
        UILabel lowMemoryWarningLabel;

        Button debugBarButton;
        UIButton cacheButton, simulatorSwitch;
        UISlider simulatorPowerSlider;
        UIButton garageButton, videoButton, closeButton;
        UIButton simLmwButton, qualityButton, notificationButton;
        UIButton productNewsTestButton, productNewsWipeButton;

        /// <summary>
        /// Gates SetVideoStatus. Starting true means video status updates overwrite the career text
        /// until the video button flips it.
        /// </summary>
        private bool showVideoInsteadOfCareer = true;
        /// <summary>
        /// Last text written by SetQualityMode. Starting at null means the first non-null text is
        /// always written.
        /// </summary>
        private string lastQualityModeLabel = null; 

        /// <summary>
        /// The property-based callbacks are raised with ?.Invoke, so leaving them unassigned is
        /// allowed; each one runs after the bar has already collapsed.
        /// </summary>
        public Action CacheButtonClicked { get; set; }
        public Action QualityButtonClicked { get; set; }
        public Action SimulateLmwButton { get; set; }
        public Action GarageButtonClicked { get; set; }
        UIButton careerLevelPlus;
        UIButton careerLevelMinus;

        protected override void Awake()
        {
            base.Awake();
            controller = AddComponent<DebugBarViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Semi-transparent black. FireLagSignalEffect animates back to this same colour, so
            // keep the two in step.
            BackgroundColor = Colors.Black50;

            // careerInfoLabel and videoStatus get identical Layout arguments, so they overlap.
            // SetVideoStatus empties this label so the two texts don't draw on top of each other.
            careerInfoLabel = UIView.Create<UILabel>(transform, "careerInfoLabel");
            careerInfoLabel.Alignment = TextAnchor.MiddleCenter;
            careerInfoLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            careerInfoLabel.Color = Color.white;
            careerInfoLabel.FontSize = 12;
            careerInfoLabel.Height = CompactDebugBarHeight;

            fpsLabel = UIView.Create<UILabel>(transform, "fpsLabel");
            fpsLabel.Alignment = TextAnchor.MiddleRight;
            fpsLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            fpsLabel.Color = Color.white;
            fpsLabel.FontSize = 12;
            fpsLabel.Height = CompactDebugBarHeight;

            qualityModeLabel = UIView.Create<UILabel>(transform, "qualityModeLabel");
            qualityModeLabel.Alignment = TextAnchor.MiddleRight;
            qualityModeLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            qualityModeLabel.Color = Color.white;
            qualityModeLabel.FontSize = 12;
            qualityModeLabel.Height = CompactDebugBarHeight;

            qualityLabel = UIView.Create<UILabel>(transform, "qualityLabel");
            qualityLabel.Alignment = TextAnchor.MiddleRight;
            qualityLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            qualityLabel.Color = Color.white;
            qualityLabel.FontSize = 12;
            qualityLabel.Height = CompactDebugBarHeight;

            memoryLabel = UIView.Create<UILabel>(transform, "memoryLabel");
            memoryLabel.Alignment = TextAnchor.MiddleLeft;
            memoryLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            memoryLabel.Color = Color.white;
            memoryLabel.FontSize = 12;
            memoryLabel.Height = CompactDebugBarHeight;

            lagsLabel = UIView.Create<UILabel>(transform, "lagsLabel");
            lagsLabel.Alignment = TextAnchor.MiddleLeft;
            lagsLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            lagsLabel.Color = Color.white;
            lagsLabel.FontSize = 12;
            lagsLabel.Height = CompactDebugBarHeight;

            videoStatus = UIView.Create<UILabel>(transform, "videoStatus");
            videoStatus.Alignment = TextAnchor.MiddleLeft;
            videoStatus.HorizontalOverflow = HorizontalWrapMode.Overflow;
            videoStatus.Color = Color.white;
            videoStatus.FontSize = 12;
            videoStatus.Height = CompactDebugBarHeight;

            // TrimSize runs after the text is set, so the label's size fits that text. The label
            // starts hidden but is later toggled through Active, not Hidden.
            realityLevelModifiedLabel = UIView.Create<UILabel>(transform, "realityLevelModifiedLabel");
            realityLevelModifiedLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            realityLevelModifiedLabel.Color = Color.red;
            realityLevelModifiedLabel.FontSize = 12;
            realityLevelModifiedLabel.Text = "Reality level!";
            realityLevelModifiedLabel.TrimSize();
            realityLevelModifiedLabel.Hidden = true;

            routeDistanceModifiedLabel = UIView.Create<UILabel>(transform, "routeDistanceModifiedLabel");
            routeDistanceModifiedLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            routeDistanceModifiedLabel.Color = Color.red;
            routeDistanceModifiedLabel.FontSize = 12;
            routeDistanceModifiedLabel.Text = "Route distance!";
            routeDistanceModifiedLabel.TrimSize();
            routeDistanceModifiedLabel.Hidden = true;


            // A red pill-shaped badge that fades in and out; Alpha 0 keeps it invisible until
            // ShowLowMemoryWarning flashes it. The very large corner radius rounds the ends as far
            // as its height allows.
            lowMemoryWarningView = UIView.Create<UIView>(transform, "lowMemoryWarningView");
            lowMemoryWarningView.Height = CompactDebugBarHeight;
            lowMemoryWarningView.SetCornerRadius(float.MaxValue);
            lowMemoryWarningView.BackgroundColor = Color.red;
            lowMemoryWarningView.Alpha = 0;

            // Parented to the badge so it fades with it. TrimSize fixes the label width that
            // LayoutChildren uses to size the badge.
            lowMemoryWarningLabel = UIView.Create<UILabel>(lowMemoryWarningView.transform);
            lowMemoryWarningLabel.name = "lowMemoryWarningLabel";
            lowMemoryWarningLabel.Text = "LOW MEMORY WARNING";
            lowMemoryWarningLabel.Alignment = TextAnchor.MiddleCenter;
            lowMemoryWarningLabel.Color = Color.white;
            lowMemoryWarningLabel.FontSize = 10;
            lowMemoryWarningLabel.TrimSize();

            // A Button on the bar itself, so a tap anywhere on the compact strip expands it.
            debugBarButton = AddComponent<Button>();
            debugBarButton.onClick.AddListener(() => ShowSpaciousDebugBar());

            // Each expanded-mode button drops its minimum width and takes its preferred width, so
            // it is just wide enough for its caption. LayoutChildren chains buttons by their Right
            // edge, so these widths decide where every later button lands.
            cacheButton = ButtonFactory.CreateWhite(transform, "Cache");
            cacheButton.name = "cacheButton";
            cacheButton.MinWidth = 0;
            cacheButton.SetPreferredWidth();
            cacheButton.OnClick.AddListener(OnCacheButtonClick);
            cacheButton.Hidden = true;
            
            qualityButton = ButtonFactory.CreateWhite(transform, "Quality");
            qualityButton.name = "qualityButton";
            qualityButton.MinWidth = 0;
            qualityButton.SetPreferredWidth();
            qualityButton.OnClick.AddListener(OnQualityButtonClick);
            qualityButton.Hidden = true;
            
            simLmwButton = ButtonFactory.CreateWhite(transform, "Simulate LMW");
            simLmwButton.name = "simLmwButton";
            simLmwButton.MinWidth = 0;
            simLmwButton.SetPreferredWidth();
            simLmwButton.OnClick.AddListener(OnLMWSimuButtonClick);
            simLmwButton.Hidden = true;
            
            notificationButton = ButtonFactory.CreateWhite(transform, "Notification");
            notificationButton.name = "notificationButton";
            notificationButton.MinWidth = 0;
            notificationButton.SetPreferredWidth();
            // Calls the controller directly, so unlike the Cache, Quality, Simulate LMW and Garage
            // buttons it does not collapse the bar.
            notificationButton.OnClick.AddListener(controller.ShowTestNotification);
            notificationButton.Hidden = true;
            
            garageButton = ButtonFactory.CreateWhite(transform, "Garage");
            garageButton.name = "garageButton";
            garageButton.MinWidth = 0;
            garageButton.SetPreferredWidth();
            garageButton.OnClick.AddListener(OnGarageButtonClick);
            garageButton.Hidden = true;
            
            videoButton = ButtonFactory.CreateWhite(transform, "Video/Career");
            videoButton.name = "videoButton";
            videoButton.MinWidth = 0;
            videoButton.SetPreferredWidth();
            videoButton.OnClick.AddListener(OnVideoButtonClick);
            videoButton.Hidden = true;
            
            // The caption is only the starting text; UpdateSimState replaces it with the current
            // power, OFF or unavailable.
            simulatorSwitch = ButtonFactory.CreateWhite(transform, "Simulator: 1000W");
            simulatorSwitch.name = "simulatorSwitch";
            simulatorSwitch.MinWidth = 0;
            simulatorSwitch.SetPreferredWidth();
            simulatorSwitch.OnClick.AddListener(controller.SwitchSimulator);
            simulatorSwitch.Hidden = true;
            
            // ShowSpaciousDebugBar does not unhide the slider; only UpdateSimState shows it, when
            // the simulator is enabled.
            simulatorPowerSlider = UIView.Create<UISlider>(transform);
            simulatorPowerSlider.Size = new Vector2(60, 14);
            simulatorPowerSlider.Background.SetCornerRadius(4);
            simulatorPowerSlider.Background.BackgroundColor = Colors.White60;
            simulatorPowerSlider.Fill.SetCornerRadius(4);
            simulatorPowerSlider.Fill.BackgroundColor = Colors.White;
            simulatorPowerSlider.Hidden = true;
            simulatorPowerSlider.Handle.SetCornerRadius(7);
            simulatorPowerSlider.OnValueChanged.AddListener(controller.SetSimulator);
            
            // A round, icon-only button on a clear background that collapses the bar again.
            closeButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            closeButton.name = "closeButton";
            closeButton.Size = new Vector2(20, 20);
            closeButton.Image.Size = new Vector2(15, 15);
            closeButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            closeButton.BackgroundColor = Colors.Clear;
            closeButton.OnClick.AddListener(() => ShowCompactDebugBar());
            closeButton.Hidden = true;
            
            // The career level buttons are not hidden here, and neither the compact nor the
            // expanded mode touches them. Their visibility is set only by
            // ShowCareerDetailScreenDebugViews.
            careerLevelPlus = ButtonFactory.CreateWhite(transform, "+");
            careerLevelPlus.name = "careerLevelPlus";
            careerLevelPlus.MinWidth = 30;
            careerLevelPlus.SetPreferredWidth();
            careerLevelPlus.OnClick.AddListener(controller.IncreaseCareerLevel);
            
            careerLevelMinus = ButtonFactory.CreateWhite(transform, "-");
            careerLevelMinus.name = "careerLevelMinus";
            careerLevelMinus.MinWidth = 30;
            careerLevelMinus.SetPreferredWidth();
            careerLevelMinus.OnClick.AddListener(controller.DecreaseCareerLevel);
            
            productNewsTestButton = ButtonFactory.CreateWhite(transform, "Braze event");
            productNewsTestButton.name = "productNewsTestButton";
            productNewsTestButton.MinWidth = 30;
            productNewsTestButton.SetPreferredWidth();
            productNewsTestButton.OnClick.AddListener(controller.ShowBrazeInAppMessage);
            productNewsTestButton.Hidden = true;
            
            productNewsWipeButton = ButtonFactory.CreateWhite(transform, "Braze wipe");
            productNewsWipeButton.name = "productNewsWipeButton";
            productNewsWipeButton.MinWidth = 30;
            productNewsWipeButton.SetPreferredWidth();
            productNewsWipeButton.OnClick.AddListener(controller.WipeBrazeData);
            productNewsWipeButton.Hidden = true;
        }

        /// <summary>
        /// Animates back to height 15 while keeping the current width, and hides every
        /// expanded-mode control, including the slider.
        /// </summary>
        void ShowCompactDebugBar()
        {
            SetSizeAnimated(new Vector2(Width, CompactDebugBarHeight));
            closeButton.Hidden = true;
            simLmwButton.Hidden = true;
            cacheButton.Hidden = true;
            qualityButton.Hidden = true;
            notificationButton.Hidden = true;
            productNewsTestButton.Hidden = true;
            productNewsWipeButton.Hidden = true;
            garageButton.Hidden = true;
            videoButton.Hidden = true;
            simulatorSwitch.Hidden = true;
            simulatorPowerSlider.Hidden = true;
        }

        /// <summary>
        /// Animates to height 60 and shows the expanded-mode buttons, but not the slider. The
        /// controller is then told to initialise the simulator.
        /// </summary>
        public void ShowSpaciousDebugBar()
        {
            SetSizeAnimated(new Vector2(Width, FullDebugBarHeight));
            closeButton.Hidden = false;
            simLmwButton.Hidden = false;
            cacheButton.Hidden = false;
            qualityButton.Hidden = false;
            productNewsTestButton.Hidden = false;
            notificationButton.Hidden = false;
            productNewsWipeButton.Hidden = false;
            garageButton.Hidden = false;
            videoButton.Hidden = false;
            simulatorSwitch.Hidden = false;
            controller.InitSimulator();
        }

        /// <summary>
        /// Updates only while the video view is selected. Then the career text is cleared and the
        /// status replaces it; otherwise the call is ignored.
        /// </summary>
        public void SetVideoStatus(string text)
        {
            // it is a bit messy, when switched to video screen, this text will be updated on play/pause for sure
            // if we are not switching screens and show video instead of career info, I don't want this callback to disturb it
            if (showVideoInsteadOfCareer)
            {
                careerInfoLabel.Text = "";
                videoStatus.Text = text;
            }
        }

        public void SetFps(string text)
        {
            fpsLabel.Text = text;
        }

        public void SetQualityMode(string text)
        {
            // Skips the label write when the text hasn't changed since the last call.
            if (text != lastQualityModeLabel)
            {
                lastQualityModeLabel = text;
                qualityModeLabel.Text = text;
            }
        }
        
        public void SetQuality(string text)
        {
            qualityLabel.Text = text;
        }

        public void SetRam(string text)
        {
            memoryLabel.Text = text;
        }

        public void SetLags(string text)
        {
            lagsLabel.Text = text;
        }

        /// <summary>
        /// Uses Active rather than Hidden, the opposite of how Initialize hid this label.
        /// </summary>
        public void ShowRealityLevelModified(bool show)
        {
            realityLevelModifiedLabel.Active = show;
        }

        public void ShowRouteDistanceModified(bool show)
        {
            routeDistanceModifiedLabel.Active = show;
        }

        public void SetCareerInfo(string text)
        {
            careerInfoLabel.Text = text;
        }

        /// <summary>
        /// Stops any running fade and resets alpha first, so calling again restarts the blink from
        /// zero. The counter is local, so each call keeps its own count.
        /// </summary>
        public void ShowLowMemoryWarning()
        {
            int counter = 0;
            lowMemoryWarningView.StopAlphaAnimation();
            lowMemoryWarningView.Alpha = 0;
            AnimateWarning();

            // Each completed fade calls this again and targets 1 minus the current alpha. From 0,
            // calls 1 to 10 fade to 1, 0, 1 and so on, giving five blinks of 0.3 s each way, about
            // 3 s in total. The 11th call sets alpha to 0 and stops.
            void AnimateWarning()
            {
                counter++;
                if (counter < 11)
                {
                    lowMemoryWarningView.SetAlphaAnimated(1 - lowMemoryWarningView.Alpha, 0.3f, AnimateWarning);
                }
                else
                {
                    lowMemoryWarningView.Alpha = 0;
                }
            }
        }

        /// <summary>
        /// Shows or hides the plus and minus career level buttons together.
        /// </summary>
        public void ShowCareerDetailScreenDebugViews(bool show)
        {
            careerLevelPlus.Hidden = !show;
            careerLevelMinus.Hidden = !show;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The left group of labels shares its anchor values and differs only in the fifth
            // argument (20, 170, 300). The right group uses anchor 1 and spaces itself by the
            // seventh argument (20, 60, 100, 140, 220).
            memoryLabel.Layout(0, 0, 0, 0, 20, 0, 0, 0);
            lagsLabel.Layout(0, 0, 0, 0, 170, 0, 0, 0);
            videoStatus.Layout(0, 0, 0, 0, 300, 0, 0, 0);
            careerInfoLabel.Layout(0, 0, 0, 0, 300, 0, 0, 0);
            fpsLabel.Layout(1, 0, 1, 0, 0, 0, 20, 0);
            qualityModeLabel.Layout(1, 0, 1, 0, 0, 0, 60, 0);
            qualityLabel.Layout(1, 0, 1, 0, 0, 0, 100, 0);
            realityLevelModifiedLabel.Layout(1, 0, 1, 0, 0, 0, 140, 0);
            routeDistanceModifiedLabel.Layout(1, 0, 1, 0, 0, 0, 220, 0);
            
            // Each button starts 15 past the previous button's Right, so a button must be laid out
            // after the one before it; reordering these lines would read a stale Right. For
            // example, if qualityButton spans 15 to 75, cacheButton starts at 90.
            qualityButton.Layout(0, 0.5f, 0, 0.5f, 15, CompactDebugBarHeight, 0, 0);
            cacheButton.Layout(0, 0.5f, 0, 0.5f, qualityButton.Right + 15, CompactDebugBarHeight, 0, 0);
            simLmwButton.Layout(0, 0.5f, 0, 0.5f, cacheButton.Right + 15, CompactDebugBarHeight, 0, 0);
            productNewsTestButton.Layout(0, 0.5f, 0, 0.5f, simLmwButton.Right + 15, CompactDebugBarHeight, 0, 0);
            productNewsWipeButton.Layout(0, 0.5f, 0, 0.5f, productNewsTestButton.Right + 15, CompactDebugBarHeight, 0, 0);
            notificationButton.Layout(0, 0.5f, 0, 0.5f, productNewsWipeButton.Right + 15, CompactDebugBarHeight, 0, 0);
            garageButton.Layout(0, 0.5f, 0, 0.5f, notificationButton.Right + 15, CompactDebugBarHeight, 0, 0);
            videoButton.Layout(0, 0.5f, 0, 0.5f, garageButton.Right + 15, CompactDebugBarHeight, 0, 0);
            simulatorSwitch.Layout(0, 0.5f, 0, 0.5f, videoButton.Right + 15, CompactDebugBarHeight, 0, 0);
            // The slider follows the simulator switch with a smaller gap of 5.
            simulatorPowerSlider.Layout(0, 0.5f, 0, 0.5f, simulatorSwitch.Right + 5, CompactDebugBarHeight, 0, 0);

            closeButton.Layout(1, 0.5f, 1, 0.5f, 0, CompactDebugBarHeight, 20, 0);
            
            // The badge is 8 wider than its trimmed label; a 110-wide label gives a 118-wide badge
            // with the label centred at half its size.
            lowMemoryWarningView.Width = lowMemoryWarningLabel.Width + 8;
            lowMemoryWarningView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
            lowMemoryWarningLabel.Center = lowMemoryWarningView.Size / 2;

            // Placed right to left from the close button: plus ends 50 left of it, and minus ends
            // 10 left of plus. Both are centred on the bar's Height at the time of layout.
            careerLevelPlus.Right = closeButton.Left - 50;
            careerLevelPlus.CenterY = Height / 2;
            careerLevelMinus.Right = careerLevelPlus.Left - 10;
            careerLevelMinus.CenterY = Height / 2;
        }
        
        /// <summary>
        /// Collapses first, then notifies subscribers.
        /// </summary>
        void OnCacheButtonClick()
        {
            ShowCompactDebugBar();    
            CacheButtonClicked?.Invoke();
        }

        void OnQualityButtonClick()
        {
            ShowCompactDebugBar();    
            QualityButtonClicked?.Invoke();
        }

        void OnLMWSimuButtonClick()
        {
            ShowCompactDebugBar();    
            SimulateLmwButton?.Invoke();
        }

        /// <summary>
        /// A value of -1 marks the simulator as unavailable and is checked before enabled, so it
        /// wins whatever enabled is. A negative overwriteSliderPosition, the default, leaves the
        /// slider where it is. For example, (true, 250, 0.4f) shows "Simulator: 250W", reveals the
        /// slider and moves it to 0.4.
        /// </summary>
        public void UpdateSimState(bool enabled, int value = 0, float overwriteSliderPosition = -1)
        {
            if (value == -1)
            {
                simulatorSwitch.Text = "Simulator unavail";
                simulatorPowerSlider.Hidden = true;
                return;
            }

            if (enabled)
            {
                simulatorSwitch.Text = $"Simulator: {value}W";
                simulatorPowerSlider.Hidden = false;
                if (overwriteSliderPosition >= 0)
                {
                    // The listener is detached while the value is set, so the programmatic move
                    // isn't reported back to controller.SetSimulator. It is reattached right
                    // after.
                    simulatorPowerSlider.OnValueChanged.RemoveListener(controller.SetSimulator);
                    simulatorPowerSlider.Value = overwriteSliderPosition;
                    simulatorPowerSlider.OnValueChanged.AddListener(controller.SetSimulator);
                }
            }
            else
            {
                simulatorSwitch.Text = $"Simulator: OFF";
                simulatorPowerSlider.Hidden = true;
            }
        }

        void OnGarageButtonClick()
        {
            ShowCompactDebugBar();
            GarageButtonClicked?.Invoke();
        }

        /// <summary>
        /// Flips which text SetVideoStatus may write and clears the video text. The career label is
        /// not refilled here; it waits for the next SetCareerInfo call.
        /// </summary>
        void OnVideoButtonClick()
        {
            videoStatus.Text = "";
            showVideoInsteadOfCareer = !showVideoInsteadOfCareer;
        }

        /// <summary>
        /// Jumps to red, then fades back to the bar's normal Black50 over 0.2 s; setting red first
        /// makes the animation start from it.
        /// </summary>
        public void FireLagSignalEffect()
        {
            BackgroundColor = Color.red;
            SetBackgroundColorAnimated(Colors.Black50, 0.2f);
        }
    }
}
