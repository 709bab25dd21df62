/*
 * Builds a settings panel in code: a white heading label, then a two-column grid where each
 * setting is one row made of a label and its control, which is either a dropdown or a switch
 * wrapped in its own container. Awake attaches a SettingsViewController, and Initialize reads that
 * controller's capability flags to decide which optional rows to build and connects most controls'
 * change events to controller update methods. The public setters and Initialize* methods then fill
 * dropdown items, selections and switch states, and many of them skip controls that were never
 * built or were removed. Subclasses supply the grid cell size, and the Hide* methods and
 * SetWorkoutSpecificSettings destroy rows that do not apply in a given context.
 */
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu.Settings
{
    /// <summary>
    /// Visual presentation code for settings view.
    /// Class cannot be sealed due to need of two different implementation (workout and course).
    /// </summary>
    public abstract class SettingsViewBase : UIView
    {
        /// <summary>
        /// Grid container for every label/control pair. Initialize parents all setting rows here
        /// rather than on the view itself, so the view's vertical layout stacks only the heading
        /// and this grid.
        /// </summary>
        private UIRect routeSettings;
        /// <summary>
        /// Configured in LayoutChildren through SetGridLayoutParameters, which fixes it at two
        /// columns: labels in the left column, controls in the right.
        /// </summary>
        private GridLayoutGroup routeSettingsLayout;
        /// <summary>
        /// Vertical layout on the view root that stacks the heading above the grid. Its spacing and
        /// padding are assigned in LayoutChildren, not in Initialize.
        /// </summary>
        private VerticalLayoutGroup layout;
        
        #region Controls

        /// <summary>
        /// Heading above the grid, created as a direct child of the view.
        /// SetWorkoutSpecificSettings replaces its text.
        /// </summary>
        private UILabel routeSettingsLabel;
        
        private UILabel powerUnitLabel;

        /// <summary>
        /// Accessing dropdown to setup its value
        /// and listening to its changes.
        /// </summary>
        public UIDropdown PowerUnitDropdown;
        
        private UILabel routeAutoPauseLabel;
        /// <summary>
        /// Initialize connects this switch to Controller.UpdateAutoPause.
        /// SetWorkoutSpecificSettings removes it by destroying its container.
        /// </summary>
        public UISwitch AutoPauseToggle;

        private UILabel saveWarmupCooldownLabel;
        public UISwitch SaveWarmupCooldownToggle;

        private UILabel riderCameraDistanceLabel;

        /// <summary>
        /// Accessing dropdown to setup its value
        /// and listening to its changes.
        /// </summary>
        public UIDropdown RiderCameraDistanceDropdown;

        private UILabel graphicsQualityLabel;
        
        /// <summary>
        /// Accessing dropdown to setup its value
        /// and listening to its changes.
        /// </summary>
        public UIDropdown GraphicsQualityDropdown;

        private UILabel videoPlayerLabel;
        /// <summary>
        /// Stays null unless Controller.CanShowNewVideoSettings was true during Initialize, and
        /// HideVideoPlayerSettings sets it back to null. Both video player setters check for null
        /// before using it.
        /// </summary>
        public UIDropdown videoPlayerDropdown;

        private UILabel videoQualityLabel;
        
        /// <summary>
        /// Accessing dropdown to setup its value
        /// and listening to its changes.
        /// </summary>
        public UIDropdown VideoQualityDropdown;
        
        private UILabel languageLabel;
        /// <summary>
        /// HideLanguage sets this to null after destroying it. SetLanguageItems and
        /// SetLanguageSelectedItem return early in that case.
        /// </summary>
        public UIDropdown LanguageDropdown;

        private UILabel draftingLabel;
        public UIDropdown DraftingDropdown;

        private UILabel showRiderLabelsLabel;
        public UISwitch ShowRiderLabelsToggle;

        private UILabel showDetailAltitudeChartLabel;
        public UISwitch ShowDetailAltitudeChartToggle;
        
        private UILabel showNearbyListLabel;
        public UISwitch ShowNearbyListToggle;
        
        private UILabel showSplitInfoLabel;
        public UISwitch ShowSplitInfoToggle;

        private UILabel enableSoundsLabel;
        public UISwitch EnableSoundsToggle;

        private UILabel allowPanoramaLabel;
        public UISwitch AllowPanoramaToggle;

        private UILabel enableLiveSegmentsLabel;
        public UISwitch EnableLiveSegmentsToggle;

        private UILabel enableAutoCameraModeSwitchLabel;
        public UISwitch EnableAutoCameraModeSwitchToggle;

        private UILabel uiScaleLabel;
        /// <summary>
        /// Unlike the other dropdowns, it gets its items and initial selection directly from the
        /// controller inside Initialize, not through a setter.
        /// </summary>
        public UIDropdown UIScaleDropdown;

        private UILabel realityLevelLabel;
        #region Controller

        /// <summary>
        /// Added in Awake and assignable only inside this class. Initialize reads its capability
        /// flags, and every control listener forwards to it.
        /// </summary>
        public SettingsViewController Controller { get; private set; }

        #endregion
        
        /// <summary>
        /// HideRealityLevelSettings sets this to null, and both reality level setters return early
        /// when it is null.
        /// </summary>
        public UIDropdown RealityLevelDropdown;

        private UILabel useGlobalBikeLabel;

        /// <summary>
        /// Built only when Controller.CanChangeBikeSource is true. Its listener is added in
        /// InitializeGlobalBikeToggle, not in Initialize.
        /// </summary>
        public UISwitch UseGlobalBikeToggle;

        // Simulator
        private UILabel simulatorEnabledLabel;
        /// <summary>
        /// Built together with SimulatorPowerDropdown and SimulatorConstantPowerToggle, and only
        /// when Controller.CanUseSimulators is true.
        /// </summary>
        public UISwitch SimulatorEnabledToggle;

        private UILabel simulatorPowerLabel;
        public UIDropdown SimulatorPowerDropdown;

        private UILabel simulatorConstantPowerLabel;
        public UISwitch SimulatorConstantPowerToggle;

        private UILabel showRouteHashLabel;
        /// <summary>
        /// Built only when Controller.CanShowRouteHash is true. Its listener is added in
        /// InitializeShowRouteHashToggle.
        /// </summary>
        public UISwitch ShowRouteHashToggle;

        private UILabel ghostRiderCountLabel;
        /// <summary>
        /// HideGhostRidersSettings sets this to null, and the ghost rider setters return early when
        /// it is null.
        /// </summary>
        public UIDropdown GhostRiderCountDropdown;

        private UILabel enableRideNextLabel;
        /// <summary>
        /// Always built, but its listener is added in InitializeRideNextEnableToggle, after the
        /// initial state has been applied.
        /// </summary>
        public UISwitch EnableRideNextToggle;

        private UILabel hideNetRidesLabel;
        /// <summary>
        /// Always built. As with the ride-next switch, its listener is added later, in
        /// InitializeHideNetRidesToggle.
        /// </summary>
        public UISwitch HideNetRidesToggle;

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// The controller is created here so that it exists before Initialize reads its flags and
        /// binds listeners to it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<SettingsViewController>();
        }

        #endregion

        
        #region UIView
        /// <summary>
        /// Creation order matters here. The grid places children in sibling order and fills two
        /// columns left to right, so each label must be followed by exactly one control to stay on
        /// the same row. For example, the power unit label lands in row 0 column 0 and its dropdown
        /// in row 0 column 1. Each conditional block adds only complete pairs, so skipping a block
        /// does not shift later rows out of alignment.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // The reference is stored because LayoutChildren sets this layout's spacing and
            // padding later.
            layout = AddComponent<VerticalLayoutGroup>();
            // Preferred size on both axes lets the view grow or shrink to fit however many rows
            // were actually built.
            var fitter = AddComponent<ContentSizeFitter>();
            fitter.verticalFit=ContentSizeFitter.FitMode.PreferredSize;
            fitter.horizontalFit=ContentSizeFitter.FitMode.PreferredSize;
            
            // Created before the grid, so the vertical layout places the heading above it.
            routeSettingsLabel= LabelFactory.Create(transform, I18n.Settings.Get("settingsRouteSettingsLabel"), 25);
            routeSettingsLabel.name = "routeSettingsLabel";
            routeSettingsLabel.Color = Colors.White;
            
            // Every row below is parented to this container's transform, which makes it a grid
            // cell.
            routeSettings = UIRect.Create<UIRect>(transform, "routeSettings");
            routeSettingsLayout = routeSettings.AddComponent<GridLayoutGroup>();
            routeSettingsLayout.name = "routeSettingsLayout";
            
            powerUnitLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsPowerUnitLabel"));
            powerUnitLabel.name = "powerUnitLabel";
            powerUnitLabel.Color = Colors.White;
            
            PowerUnitDropdown = DropdownFactory.Create(routeSettings.transform, "PowerUnitDropdown");
            // The lambda casts the selected index to PowerUnit, giving the enum value whose
            // underlying number equals that index. The items passed to SetPowerUnitItems must
            // therefore be ordered to match those numbers.
            PowerUnitDropdown.OnValueChanged.AddListener(i =>
            {
                Controller.UpdatePowerUnit((PowerUnit) i);
            });

            routeAutoPauseLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsAutoPauseLabel"));
            routeAutoPauseLabel.name = "routeAutoPauseLabel";
            routeAutoPauseLabel.Color = Colors.White;

            // The switch sits inside its own container, so the container, not the switch, becomes
            // the grid cell. LayoutChildren positions the switch inside that cell, and the removal
            // code destroys the container so the whole cell disappears.
            var routeAutoPauseToggleContainer = UIRect.Create<UIRect>(routeSettings.transform, "AutoPauseToggleContainer");
            AutoPauseToggle = ToggleFactory.CreateSwitch(routeAutoPauseToggleContainer.transform, "AutoPauseToggle");
            AutoPauseToggle.OnValueChanged.AddListener(isOn =>
            {
                Controller.UpdateAutoPause(isOn);
            });

            saveWarmupCooldownLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsSaveWarmupCooldown"));
            saveWarmupCooldownLabel.name = "saveWarmupCooldownLabel";
            saveWarmupCooldownLabel.Color = Colors.White;

            var saveWarmupCooldownToggleContainer = UIRect.Create<UIRect>(routeSettings.transform, "SaveWarmupCooldownToggleContainer");
            SaveWarmupCooldownToggle = ToggleFactory.CreateSwitch(saveWarmupCooldownToggleContainer.transform, "SaveWarmupCooldownToggle");
            SaveWarmupCooldownToggle.OnValueChanged.AddListener(isOn =>
            {
                Controller.UpdateSaveWarmupCooldown(isOn);
            });

            riderCameraDistanceLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsCameraDistanceLabel"));
            riderCameraDistanceLabel.name = "riderCameraDistanceLabel";
            riderCameraDistanceLabel.Color = Colors.White;
            
            RiderCameraDistanceDropdown = DropdownFactory.Create(routeSettings.transform, "RiderCameraDistanceDropdown");
            // As with the power unit dropdown, the index is cast straight to RiderCameraDistance,
            // so the item order must follow that enum's numeric values.
            RiderCameraDistanceDropdown.OnValueChanged.AddListener(i =>
            {
                Controller.UpdateRiderCameraDistance((RiderCameraDistance) i);
            });

            graphicsQualityLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsGraphicsQualityLabel"));
            graphicsQualityLabel.name = "graphicsQualityLabel";
            graphicsQualityLabel.Color = Colors.White;
            
            GraphicsQualityDropdown = DropdownFactory.Create(routeSettings.transform, "GraphicsQualityDropdown");
            // A method group binds to the Controller instance that exists at this moment. The
            // lambdas elsewhere instead read Controller each time an event fires.
            GraphicsQualityDropdown.OnValueChanged.AddListener(Controller.UpdateGraphicsQuality);


            // Optional row. When the flag is false, videoPlayerDropdown stays null and its setters
            // do nothing.
            if (Controller.CanShowNewVideoSettings)
            {
                videoPlayerLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsVideoPlayerLabel"));
                videoPlayerLabel.name = "videoPlayerLabel";
                videoPlayerLabel.Color = Colors.White;
            
                videoPlayerDropdown = DropdownFactory.Create(routeSettings.transform, "videoPlayerDropdown");
                videoPlayerDropdown.OnValueChanged.AddListener(Controller.UpdateVideoPlayer);
            }

            videoQualityLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsPrefferedVideoQualityLabel"));
            videoQualityLabel.name = "videoQualityLabel";
            videoQualityLabel.Color = Colors.White;
            
            VideoQualityDropdown = DropdownFactory.Create(routeSettings.transform, "VideoQualityDropdown");
            VideoQualityDropdown.OnValueChanged.AddListener(Controller.UpdateVideoQuality);
            
            draftingLabel= LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsDraftingLabel"));
            draftingLabel.name = "draftingLabel";
            draftingLabel.Color = Colors.White;
            
            DraftingDropdown = DropdownFactory.Create(routeSettings.transform,"DraftingDropdown");
            DraftingDropdown.OnValueChanged.AddListener(i =>
            {
                // The selected index is used as a position in
                // UserSettingsDataRemote.DraftingDisplayUnitsVales. For example, index 2 sends the
                // third entry to the controller, so the items given to SetDraftingItems must line
                // up with that collection position by position.
                var draftingItem = UserSettingsDataRemote.DraftingDisplayUnitsVales[i];
                Controller.UpdateDrafting(draftingItem);
            });

            hideNetRidesLabel= LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsHideNetRidersLabel"));
            hideNetRidesLabel.name = "hideNetRidesLabel";
            hideNetRidesLabel.Color = Colors.White;
            
            var hideNetRidesToggleContainer = UIRect.Create<UIRect>(routeSettings.transform, "HideNetRidesToggleContainer");
            // No listener is added here. InitializeHideNetRidesToggle adds it after applying the
            // stored value.
            HideNetRidesToggle = ToggleFactory.CreateSwitch(hideNetRidesToggleContainer.transform, "HideNetRidesToggle");

            showRiderLabelsLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("showRiderLabels"));
            showRiderLabelsLabel.name = "showRiderLabelsLabel";
            showRiderLabelsLabel.Color = Colors.White;
            
            var showRiderLabelsToggleContainer = UIRect.Create<UIRect>(routeSettings.transform);
            ShowRiderLabelsToggle = ToggleFactory.CreateSwitch(showRiderLabelsToggleContainer.transform, "ShowRiderLabelsToggle");
            ShowRiderLabelsToggle.OnValueChanged.AddListener(isOn =>
            {
                Controller.UpdateShowRiderLabels(isOn);
            });

            showDetailAltitudeChartLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsShowDetailAltitudeChartLabel"));
            showDetailAltitudeChartLabel.name = "showDetailAltitudeChartLabel";
            showDetailAltitudeChartLabel.Color = Colors.White;
            
            var showDetailAltitudeChartToggleContainer = UIRect.Create<UIRect>(routeSettings.transform);
            ShowDetailAltitudeChartToggle = ToggleFactory.CreateSwitch(showDetailAltitudeChartToggleContainer.transform, "ShowDetailAltitudeChartToggle");
            ShowDetailAltitudeChartToggle.OnValueChanged.AddListener(isOn =>
            {
                Controller.UpdateShowDetailAltitudeChart(isOn);
            });

            showNearbyListLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsShowNearbyListLabel"));
            showNearbyListLabel.name = "showNearbyListLabel";
            showNearbyListLabel.Color = Colors.White;
            
            var showNearbyListToggleContainer = UIRect.Create<UIRect>(routeSettings.transform);
            ShowNearbyListToggle = ToggleFactory.CreateSwitch(showNearbyListToggleContainer.transform, "ShowNearbyListToggle");
            ShowNearbyListToggle.OnValueChanged.AddListener(isOn =>
            {
                Controller.UpdateShowNearbyList(isOn);
            });

            // Show split info label and toggle
            showSplitInfoLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsShowSplitInfoLabel"));
            showSplitInfoLabel.name = "showSplitInfoLabel";
            showSplitInfoLabel.Color = Colors.White;
            var showSplitInfoToggleContainer = UIRect.Create<UIRect>(routeSettings.transform);
            ShowSplitInfoToggle = ToggleFactory.CreateSwitch(showSplitInfoToggleContainer.transform, "ShowSplitInfoToggle");
            ShowSplitInfoToggle.OnValueChanged.AddListener(isOn =>
            {
                Controller.UpdateShowSplitInfo(isOn);
            });

            enableSoundsLabel = LabelFactory.Create(
                routeSettings.transform,
                I18n.Settings.Get("settingsEnableSoundsLabel")
            );
            enableSoundsLabel.name = "enableSoundsLabel";
            enableSoundsLabel.Color = Colors.White;

            var enableSoundsToggleContainer = UIRect.Create<UIRect>(
                routeSettings.transform, 
                "EnableSoundsToggleContainer"
            );
            
            EnableSoundsToggle = ToggleFactory.CreateSwitch(
                enableSoundsToggleContainer.transform, 
                "EnableSoundsToggle"
            );
            // Same method-group binding as the graphics quality dropdown, so the toggle's bool
            // goes directly to Controller.UpdateEnableSounds.
            EnableSoundsToggle.OnValueChanged.AddListener(Controller.UpdateEnableSounds);

            allowPanoramaLabel = LabelFactory.Create(
                routeSettings.transform,
                I18n.Settings.Get("settingsAllowPanoramicViewLabel")
            );
            allowPanoramaLabel.name = "allowPanoramaLabel";
            allowPanoramaLabel.Color = Colors.White;
            
            var allowPanoramaToggleContainer = UIRect.Create<UIRect>(
                routeSettings.transform,
                "AllowPanoramaToggleContainer"
            );

            AllowPanoramaToggle = ToggleFactory.CreateSwitch(allowPanoramaToggleContainer.transform, "AllowPanoramaToggle");
            AllowPanoramaToggle.OnValueChanged.AddListener(Controller.UpdateAllowPanorama);

            enableLiveSegmentsLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsEnableLiveSegmentsLabel"));
            enableLiveSegmentsLabel.name = "enableLiveSegmentsLabel";
            enableLiveSegmentsLabel.Color = Colors.White;
            
            var enableLiveSegmentsToggleContainer = UIRect.Create<UIRect>(routeSettings.transform, "EnableLiveSegmentsToggleContainer");
            
            EnableLiveSegmentsToggle = ToggleFactory.CreateSwitch(enableLiveSegmentsToggleContainer.transform, "EnableLiveSegmentsToggle");
            EnableLiveSegmentsToggle.OnValueChanged.AddListener(Controller.UpdateLiveSegmentsEnablement);

            
            enableAutoCameraModeSwitchLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("SettingsEnableAutoCameraSwitching"));
            enableAutoCameraModeSwitchLabel.name = "enableLiveSegmentsLabel";
            enableAutoCameraModeSwitchLabel.Color = Colors.White;
            
            var EnableAutoCameraModeSwitchToggleContainer = UIRect.Create<UIRect>(routeSettings.transform, "EnableAutoCameraModeSwitchToggleContainer");
            
            EnableAutoCameraModeSwitchToggle = ToggleFactory.CreateSwitch(EnableAutoCameraModeSwitchToggleContainer.transform, "EnableAutoCameraModeSwitchToggle");
            EnableAutoCameraModeSwitchToggle.OnValueChanged.AddListener(Controller.UpdateAutoCameraModeSwitchEnablement);
            
            languageLabel= LabelFactory.Create(routeSettings.transform, I18n.General.Get("languageLabel"));
            languageLabel.name = "languageLabel";
            languageLabel.Color = Colors.White;
            
            LanguageDropdown = DropdownFactory.Create(routeSettings.transform,"LanguageDropdown");
            LanguageDropdown.OnValueChanged.AddListener(newIndex =>
            {
                // This checks the dropdown's current SelectedIndex rather than newIndex. The
                // language dialog opens only while the dropdown has a selection of index 0 or
                // higher.
                if (LanguageDropdown.SelectedIndex > -1)
                {
                    Controller.ShowUpdateLanguageDialog(newIndex);
                }
            });
            
            uiScaleLabel= LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsUiScaleLabel"));
            uiScaleLabel.name = "uiScaleLabel";
            uiScaleLabel.Color = Colors.White;

            UIScaleDropdown = DropdownFactory.Create(routeSettings.transform, "UIScaleDropdown");
            // Items are set before the index so the index points into a filled list. The listener
            // is added afterwards, so applying the initial selection cannot reach the controller
            // through it.
            UIScaleDropdown.SetItems(Controller.UIScaleItems);
            UIScaleDropdown.SelectedIndex = Controller.UiScaleIndex;
            // Each change writes the new index back through the controller's UiScaleIndex property
            // instead of calling an update method.
            UIScaleDropdown.OnValueChanged.AddListener(index => Controller.UiScaleIndex = index);

            realityLevelLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsRealityLevelLabel"));
            realityLevelLabel.name = "realityLevelLabel";
            realityLevelLabel.Color = Colors.White;
            
            RealityLevelDropdown = DropdownFactory.Create(routeSettings.transform, "RealityLevelDropdown");
            RealityLevelDropdown.OnValueChanged.AddListener(Controller.UpdateRealityLevel);
            
            // Optional row. When the flag is false, UseGlobalBikeToggle stays null and
            // InitializeGlobalBikeToggle returns early.
            if (Controller.CanChangeBikeSource)
            {
                useGlobalBikeLabel = LabelFactory.Create(
                    routeSettings.transform, 
                    I18n.Settings.Get("settingsUseGlobalBikeLabel")
                );
                useGlobalBikeLabel.name = "useGlobalBikeLabel";
                useGlobalBikeLabel.Color = Colors.White;
            
                var useGlobalBikeToggleContainer = UIRect.Create<UIRect>(
                    routeSettings.transform, 
                    "UseGlobalBikeToggleContainer"
                );
                // No listener here. InitializeGlobalBikeToggle adds it after setting the initial
                // state.
                UseGlobalBikeToggle = ToggleFactory.CreateSwitch(useGlobalBikeToggleContainer.transform, "UseGlobalBikeToggle");
            }

            // Ghost Rider Count
            ghostRiderCountLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsGhostRiderCountLabel"));
            ghostRiderCountLabel.name = "ghostRiderCountLabel";
            ghostRiderCountLabel.Color = Colors.White;

            GhostRiderCountDropdown = DropdownFactory.Create(routeSettings.transform, "GhostRiderCountDropdown");
            GhostRiderCountDropdown.OnValueChanged.AddListener(Controller.UpdateGhostRiderCount);

            // Simulator
            if (Controller.CanUseSimulators)
            {
                // The three simulator rows are created together, so the two switches exist only as
                // a pair. InitializeSimulatorToggles requires both.
                simulatorEnabledLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsUseSimulatorLabel"));
                simulatorEnabledLabel.name = "simulatorEnabledLabel";
                simulatorEnabledLabel.Color = Colors.White;
            
                var simulatorEnabledToggleContainer = UIRect.Create<UIRect>(
                    routeSettings.transform, 
                    "SimulatorEnabledToggleContainer"
                );
                SimulatorEnabledToggle = ToggleFactory.CreateSwitch(simulatorEnabledToggleContainer.transform, "SimulatorEnabledToggle");

                simulatorPowerLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsSimulatorPowerLabel"));
                simulatorPowerLabel.name = "simulatorPowerLabel";
                simulatorPowerLabel.Color = Colors.White;

                SimulatorPowerDropdown = DropdownFactory.Create(routeSettings.transform, "SimulatorPowerDropdown");
                SimulatorPowerDropdown.OnValueChanged.AddListener(Controller.UpdateSimulatorPower);

                simulatorConstantPowerLabel = LabelFactory.Create(routeSettings.transform, "Constant power");
                simulatorConstantPowerLabel.name = "simulatorConstantPowerLabel";
                simulatorConstantPowerLabel.Color = Colors.White;
            
                var simulatorConstantPowerToggleContainer = UIRect.Create<UIRect>(
                    routeSettings.transform, 
                    "SimulatorConstantPowerToggleContainer"
                );
                SimulatorConstantPowerToggle = ToggleFactory.CreateSwitch(simulatorConstantPowerToggleContainer.transform, "SimulatorConstantPowerToggle");
            }

            // Show Route Hash
            if (Controller.CanShowRouteHash)
            {
                // Optional row. When the flag is false, ShowRouteHashToggle stays null and
                // InitializeShowRouteHashToggle returns early.
                showRouteHashLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsShowArHashLabel"));
                showRouteHashLabel.name = "showRouteHashLabel";
                showRouteHashLabel.Color = Colors.White;

                var showRouteHashToggleContainer = UIRect.Create<UIRect>(
                    routeSettings.transform, 
                    "ShowRouteHashToggleContainer"
                );
                ShowRouteHashToggle = ToggleFactory.CreateSwitch(showRouteHashToggleContainer.transform, "ShowRouteHashToggle");
            }

            // Ride next
            enableRideNextLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsEnableRideNextLabel"));
            // Last row in the grid. Its switch gets its listener later, in
            // InitializeRideNextEnableToggle.
            enableRideNextLabel.name = "enableRideNextLabel";
            enableRideNextLabel.Color = Colors.White;

            var enableRideNextToggleContainer = UIRect.Create<UIRect>(
                routeSettings.transform, 
                "EnableRideNextToggleContainer"
            );
            
            EnableRideNextToggle = ToggleFactory.CreateSwitch(
                enableRideNextToggleContainer.transform, 
                "EnableRideNextToggle"
            );
        }

        #endregion

        /// <summary>
        /// Retitles the heading and removes the rows listed below. Each removal takes out both the
        /// label and its control, so the remaining pairs keep their two-column alignment. Switches
        /// are removed by destroying their container cell. Dropdowns and labels are direct grid
        /// children, so they are destroyed themselves. These fields are not set to null here.
        /// Unity's Destroy finishes at the end of the frame, after which the overloaded equality
        /// makes the fields compare equal to null, and the null checks in LayoutChildren then skip
        /// them.
        /// </summary>
        public void SetWorkoutSpecificSettings()
        {
            // Only the text changes. The heading itself stays in place above the grid.
            routeSettingsLabel.Text = I18n.Settings.Get("workoutSettings");
            
            if (powerUnitLabel != null)
            {
                Destroy(powerUnitLabel.gameObject);
            }
            
            if (PowerUnitDropdown != null)
            {
                Destroy(PowerUnitDropdown.gameObject);
            }
            
            if (draftingLabel != null)
            {
                Destroy(draftingLabel.gameObject);
            }

            if (DraftingDropdown != null)
            {
                Destroy(DraftingDropdown.gameObject);
            }
            
            if (showDetailAltitudeChartLabel != null)
            {
                Destroy(showDetailAltitudeChartLabel.gameObject);
            }

            if (ShowDetailAltitudeChartToggle != null)
            {
                // Destroying only the switch would leave an empty container cell in the grid and
                // shift the pairing. Destroying the parent removes the whole cell.
                Destroy(ShowDetailAltitudeChartToggle.transform.parent.gameObject);
            }

            if (showNearbyListLabel != null)
            {
                Destroy(showNearbyListLabel.gameObject);
            }

            if (ShowNearbyListToggle != null)
            {
                Destroy(ShowNearbyListToggle.transform.parent.gameObject);
            }

            if (showSplitInfoLabel != null)
            {
                Destroy(showSplitInfoLabel.gameObject);
            }

            if (ShowSplitInfoToggle != null)
            {
                Destroy(ShowSplitInfoToggle.transform.parent.gameObject);
            }

            if (useGlobalBikeLabel != null)
            {
                Destroy(useGlobalBikeLabel.gameObject);
            }
            
            if (UseGlobalBikeToggle != null)
            {
                Destroy(UseGlobalBikeToggle.transform.parent.gameObject);
            }

            if (uiScaleLabel != null)
            {
                Destroy(uiScaleLabel.gameObject);
            }

            if (UIScaleDropdown != null)
            {
                Destroy(UIScaleDropdown.gameObject);
            }

            if (enableSoundsLabel != null)
            {
                Destroy(enableSoundsLabel.gameObject);
            }

            if (EnableSoundsToggle != null)
            {
                Destroy(EnableSoundsToggle.transform.parent.gameObject);
            }
            
            if (saveWarmupCooldownLabel != null)
            {
                Destroy(saveWarmupCooldownLabel.gameObject);
            }

            if (SaveWarmupCooldownToggle != null)
            {
                Destroy(SaveWarmupCooldownToggle.transform.parent.gameObject);
            }

            if (enableLiveSegmentsLabel != null)
            {
                Destroy(enableLiveSegmentsLabel.gameObject);
            }

            if (EnableLiveSegmentsToggle != null)
            {
                Destroy(EnableLiveSegmentsToggle.transform.parent.gameObject);
            }

            if (enableRideNextLabel != null)
            {
                Destroy(enableRideNextLabel.gameObject);
            }

            if (EnableRideNextToggle != null)
            {
                Destroy(EnableRideNextToggle.transform.parent.gameObject);
            }

            if (hideNetRidesLabel != null)
            {
                Destroy(hideNetRidesLabel.gameObject);
            }

            if (HideNetRidesToggle != null)
            {
                Destroy(HideNetRidesToggle.transform.parent.gameObject);
            }
        }

        /// <summary>
        /// The dropdown field is set to null right away so the null checks in the reality level
        /// setters take effect immediately, even before Unity finishes destroying the object at the
        /// end of the frame.
        /// </summary>
        public void HideRealityLevelSettings()
        {
            if (realityLevelLabel != null)
            {
                Destroy(realityLevelLabel.gameObject);
            }
            
            if (RealityLevelDropdown != null)
            {
                Destroy(RealityLevelDropdown.gameObject);
                RealityLevelDropdown = null;
            }
        }

        /// <summary>
        /// Follows the same pattern as HideRealityLevelSettings. It also works when the video
        /// player row was never built, because both fields are then already null.
        /// </summary>
        public void HideVideoPlayerSettings()
        {
            if (videoPlayerLabel != null)
            {
                Destroy(videoPlayerLabel.gameObject);
            }
            
            if (videoPlayerDropdown != null)
            {
                Destroy(videoPlayerDropdown.gameObject);
                videoPlayerDropdown = null;
            }
        }

        /// <summary>
        /// Removes the ghost rider label and dropdown and sets the dropdown field to null so its
        /// two setters become no-ops.
        /// </summary>
        public void HideGhostRidersSettings()
        {
            if (ghostRiderCountLabel != null)
            {
                Destroy(ghostRiderCountLabel.gameObject);
            }
            
            if (GhostRiderCountDropdown != null)
            {
                Destroy(GhostRiderCountDropdown.gameObject);
                GhostRiderCountDropdown = null;
            }
        }
        
        /// <summary>
        /// Removes the language row. Setting the field to null makes SetLanguageItems and
        /// SetLanguageSelectedItem return early from then on.
        /// </summary>
        public void HideLanguage()
        {
            if (languageLabel != null)
            {
                Destroy(languageLabel.gameObject);
            }
            
            if (LanguageDropdown != null)
            {
                Destroy(LanguageDropdown.gameObject);
                LanguageDropdown = null;
            }
        }
        
        #region LayoutChildren
        
        /// <summary>
        /// Applies spacing and grid settings, then lays out each switch inside its container. Every
        /// switch is checked for null first, because optional rows may never have been built and
        /// removed rows compare equal to null once destroyed.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // This spacing of 40 is the gap between the heading and the grid, the only two
            // children of this vertical layout.
            layout.spacing = 40;
            layout.padding.top = 20;
            layout.padding.bottom = 20;

            // Cell size is re-read from GetGridCellSize on every layout pass, so a subclass can
            // return a different size later and have it applied.
            SetGridLayoutParameters(routeSettingsLayout);
           
            
            if (AutoPauseToggle != null)
            {
                // Every switch gets the same arguments, so each one is placed the same way inside
                // its own grid cell.
                AutoPauseToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);    
            }
            
            if (SaveWarmupCooldownToggle != null)
            {
                SaveWarmupCooldownToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);    
            }
            
            if (ShowRiderLabelsToggle != null)
            {
                ShowRiderLabelsToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);    
            }

            if (ShowDetailAltitudeChartToggle != null)
            {
                ShowDetailAltitudeChartToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (ShowNearbyListToggle != null)
            {
                ShowNearbyListToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (ShowSplitInfoToggle != null)
            {
                ShowSplitInfoToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
            
            if (EnableSoundsToggle != null)
            {
                EnableSoundsToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
            
            if (AllowPanoramaToggle != null)
            {
                AllowPanoramaToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (EnableLiveSegmentsToggle != null)
            {
                EnableLiveSegmentsToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (EnableAutoCameraModeSwitchToggle != null)
            {
                EnableAutoCameraModeSwitchToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (UseGlobalBikeToggle != null)
            {
                UseGlobalBikeToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
            
            if (SimulatorEnabledToggle != null)
            {
                SimulatorEnabledToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
            if(SimulatorConstantPowerToggle != null)
            {
                SimulatorConstantPowerToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
            
            if (ShowRouteHashToggle != null)
            {
                ShowRouteHashToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (EnableRideNextToggle != null)
            {
                EnableRideNextToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (HideNetRidesToggle != null)
            {
                HideNetRidesToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
        }

        #endregion

        #region GridLayoutGroup helpers

        /// <summary>
        /// The parameter named layout hides the VerticalLayoutGroup field of the same name, so
        /// inside this method layout always means the grid passed in.
        /// </summary>
        private void SetGridLayoutParameters(GridLayoutGroup layout)
        {
            // Every cell, label or control, gets this same size. For example, a cell width of 300
            // makes each grid row 300 + 5 + 300 = 605 wide, using the horizontal spacing set
            // below.
            layout.cellSize = GetGridCellSize();
            layout.spacing = new Vector2(5, 20);
            layout.childAlignment = TextAnchor.UpperCenter;
            // Two fixed columns hold one label and one control per row, which is the pairing
            // Initialize relies on.
            layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            layout.constraintCount = 2;
        }
        
        /// <summary>
        /// Each subclass returns the size for one grid cell, so that size determines the width of
        /// the whole grid.
        /// </summary>
        protected abstract Vector2 GetGridCellSize();

        #endregion

        #region Control setters

        /// <summary>
        /// Set the items before setting the selected index, so the index refers to a filled list.
        /// The item order must match the PowerUnit cast in the dropdown's listener.
        /// </summary>
        public void SetPowerUnitItems(string[] items)
        {
            PowerUnitDropdown.SetItems(items);
        }

        public void SetRouteAutopause(bool pause)
        {
            AutoPauseToggle.IsOn = pause;
        }

        public void SetSaveWarmupCooldown(bool save)
        {
            SaveWarmupCooldownToggle.IsOn = save;
        }

        public void SetPowerUnitSelectedItem(int index)
        {
            // Uses the same index space as the cast in the listener, so index n selects the
            // PowerUnit whose value is n.
            PowerUnitDropdown.SelectedIndex = index;
        }

        public void SetRiderCameraDistanceItems(string[] items)
        {
            RiderCameraDistanceDropdown.SetItems(items);
        }

        public void SetRiderCameraDistanceSelectedItem(int index)
        {
            RiderCameraDistanceDropdown.SelectedIndex = index;
        }

        public void SetGraphicsQualityItems(string[] items)
        {
            GraphicsQualityDropdown.SetItems(items);
        }

        public void SetGraphicsQualitySelectedItem(int index)
        {
            GraphicsQualityDropdown.SelectedIndex = index;
        }
        
        public void SetVideoQualityItems(string[] items)
        {
            VideoQualityDropdown.SetItems(items);
        }

        /// <summary>
        /// Returns early when the video player row was never built or was removed by
        /// HideVideoPlayerSettings.
        /// </summary>
        public void SetVideoPlayerSelectedItem(int index)
        {
            if (videoPlayerDropdown == null)
                return;
                
            videoPlayerDropdown.SelectedIndex = index;
        }

        public void SetVideoPlayerItems(string[] items)
        {
            if (videoPlayerDropdown == null)
                return;
                
            videoPlayerDropdown.SetItems(items);
        }

        public void SetLanguageItems(string[] items)
        {
            if (LanguageDropdown == null)
            { 
                return;
            }
            
            LanguageDropdown.SetItems(items);
        }
        
        public void SetDraftingItems(string[] items)
        {
            // Item positions must match UserSettingsDataRemote.DraftingDisplayUnitsVales, because
            // the listener looks up the chosen index in that collection.
            DraftingDropdown.SetItems(items);
        }

        public void SetVideoQualitySelectedItem(int index)
        {
            VideoQualityDropdown.SelectedIndex = index;
        }

        public void SetLanguageSelectedItem(int index)
        {
            if (LanguageDropdown == null)
            {
                return;
            }
            
            LanguageDropdown.SelectedIndex = index;
        }

        public void SetDraftingSelectedItem(int index)
        {
            DraftingDropdown.SelectedIndex = index;
        }
        
        public void SetRiderLabelsShown(bool show)
        {
            // Returns silently when the switch is null, so the call is harmless even if the switch
            // is absent.
            if (ShowRiderLabelsToggle != null)
            {
                ShowRiderLabelsToggle.IsOn = show;
            }
        }

        public void SetRealityLevelItems(string[] items)
        {
            if (RealityLevelDropdown == null)
                return;
                
            RealityLevelDropdown.SetItems(items);
        }

        public void SetRealityLevelSelectedItem(int index)
        {
            if (RealityLevelDropdown == null)
                return;
                
            RealityLevelDropdown.SelectedIndex = index;
        }

        public void SetEnableDetailAltitudeChart(bool enable)
        {
            ShowDetailAltitudeChartToggle.IsOn = enable;
        }

        public void SetEnableNearbyList(bool enable)
        {
            ShowNearbyListToggle.IsOn = enable;
        }

        public void SetShowSplitInfo(bool enable)
        {
            ShowSplitInfoToggle.IsOn = enable;
        }

        public void SetEnableSounds(bool enable)
        {
            EnableSoundsToggle.IsOn = enable;
        }
        
        public void SetAllowPanorama(bool enable)
        {
            AllowPanoramaToggle.IsOn = enable;
        }

        public void SetEnableLiveSegments(bool liveSegmentsEnabled)
        {
            if (EnableLiveSegmentsToggle != null)
                EnableLiveSegmentsToggle.IsOn = liveSegmentsEnabled;
        }
        
        public void SetEnableAutoCameraModeSwitch(bool autoCameraModeSwitchEnabled)
        {
            if (EnableAutoCameraModeSwitchToggle != null)
                EnableAutoCameraModeSwitchToggle.IsOn = autoCameraModeSwitchEnabled;
        }
        
        /// <summary>
        /// Applies the stored state first and then subscribes, so the initial assignment cannot
        /// reach the controller through this listener. Each call adds another listener, so call it
        /// once per view, or every later change will reach the controller more than once.
        /// </summary>
        public void InitializeRideNextEnableToggle(bool enable)
        {
            if (EnableRideNextToggle == null) 
                return;
            
            EnableRideNextToggle.IsOn = enable;

            EnableRideNextToggle.OnValueChanged.AddListener(isOn =>
            {
                Controller.UpdateRideNextEnable(isOn);
            });
        }
        
        public void InitializeHideNetRidesToggle(bool enable)
        {
            if (HideNetRidesToggle == null) 
                return;
            
            // Same order as the ride-next switch: apply the value first, then subscribe to later
            // changes.
            HideNetRidesToggle.IsOn = enable;

            HideNetRidesToggle.OnValueChanged.AddListener(isOn =>
            {
                Controller.UpdateHideNetRides(isOn);
            });
        }
        
        public void InitializeGlobalBikeToggle(bool enable)
        {
            if (UseGlobalBikeToggle == null) 
                return;
            
            // Writes the underlying Toggle's isOn directly rather than going through IsOn, as the
            // other Initialize* methods for optional switches also do.
            UseGlobalBikeToggle.ToggleComponent.isOn = enable;

            UseGlobalBikeToggle.OnValueChanged.AddListener(isOn =>
            {
                Controller.SetUseGlobalBike(isOn);
            });
        }

        public void InitializeSimulatorToggles(bool enable, bool constantPower)
        {
            // Both switches are built in the same CanUseSimulators block, so the method proceeds
            // only when that block ran.
            if (SimulatorEnabledToggle == null || SimulatorConstantPowerToggle == null) 
                return;
            
            SimulatorEnabledToggle.ToggleComponent.isOn = enable;

            SimulatorEnabledToggle.OnValueChanged.AddListener(isOn =>
            {
                Controller.SetSimulatorEnabled(isOn);
            });

            SimulatorConstantPowerToggle.ToggleComponent.isOn = constantPower;

            SimulatorConstantPowerToggle.OnValueChanged.AddListener(isOn =>
            {
                Controller.SetSimulatorConstantPower(isOn);
            });
        }

        /// <summary>
        /// Unlike the ghost rider setters, this has no null check, so it relies on the simulator
        /// rows having been built in Initialize.
        /// </summary>
        public void SetSimulatorPowerItems(string[] items)
        {
            SimulatorPowerDropdown.SetItems(items);
        }

        public void SetSimulatorPowerSelectedItem(int index)
        {
            SimulatorPowerDropdown.SelectedIndex = index;
        }

        public void InitializeShowRouteHashToggle(bool enable)
        {
            if (ShowRouteHashToggle == null) 
                return;
            
            // The initial state is applied before the listener is added, so
            // Controller.SetShowRouteHash runs only for later changes.
            ShowRouteHashToggle.ToggleComponent.isOn = enable;

            ShowRouteHashToggle.OnValueChanged.AddListener(isOn =>
            {
                Controller.SetShowRouteHash(isOn);
            });
        }

        /// <summary>
        /// Returns early once HideGhostRidersSettings has removed the dropdown.
        /// </summary>
        public void SetGhostRiderCountItems(string[] items)
        {
            if (GhostRiderCountDropdown == null)
                return;
                
            GhostRiderCountDropdown.SetItems(items);
        }

        public void SetGhostRiderCountSelectedItem(int index)
        {
            if (GhostRiderCountDropdown == null)
                return;
                
            GhostRiderCountDropdown.SelectedIndex = index;
        }

        #endregion

    }
}
