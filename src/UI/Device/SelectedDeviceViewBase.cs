/*
 * Builds and lays out the detail panel for one selected device. It shows a header with name, type,
 * connection status, signal and battery, a four-slot values view, optional crank-length,
 * calibration and trainer rows, a hardware info view, and disconnect and debug buttons. Initialize
 * creates every child once and wires clicks to the Controller component that Awake adds;
 * LayoutChildren then positions the children top-down with a running y coordinate. ShowEmpty swaps
 * the device details for a placeholder with a filter description and a display-all button. Update
 * and ShowDebugButton raise DisplayAllButtonVisibilityChanged whenever the display-all or debug
 * button changes visibility.
 */
using System;
using PeldaRia.Extensions;
using PeldaRia.UI;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using I18n = Sydenor.Localization.I18n;

using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Device
{
    public class SelectedDeviceViewBase : BaseDeviceView
    {
        #region Constants
        /// <summary>
        /// Height of the name and type labels, and the default TopMargin above the icon.
        /// </summary>
        private const int LabelHeight = 30;
        /// <summary>
        /// Number of value slots; SetValueUnits rejects indexes outside [0, 4), and Clear resets
        /// each of the four.
        /// </summary>
        private const int ValueCount = 4;
        #endregion Constants

        #region Props
        protected virtual int TopMargin => LabelHeight;

        protected virtual int VerticalSpace => 24; // bigger spacing
        protected virtual int BottomMargin => 32; // default

        protected virtual int SideMargin => 25; // margin of left and right element

        /// <summary>
        /// Static gate from AppConfig; ShowEmpty and ShowDebugButton keep the gearing label and
        /// debug button hidden unless it is true.
        /// </summary>
        private static bool Debug => AppConfig.DebugAnyDeviceAdapter;

        public Action DisconnectButtonAction { get; set; }
        #endregion Props

        protected UIImageLabel batteryValueLabel;

        protected UILabel batteryLabel;

        protected DeviceValuesView valuesView;

        public UIButton DisconnectButton;

        private UILabel crankLabel;

        private UIInputField crankInputField;

        private UIButton crankButton;

        private UIWaitingIndicatorView crankIndicator;

        private UILabel calibrationLabel;

        public UIButton CalibrationButton;

        public UIButton ChangeTrainerButton;

        private UILabel emptyLabel;

        private UILabel filterLabel;

        /// <summary>
        /// Set by OnDisplayAllClick and never cleared in this class, so later ShowEmpty(true) calls
        /// keep the filter label and display-all button hidden.
        /// </summary>
        private bool displayAllClicked = false;

        public UIButton DisplayAllButton;

        protected readonly Vector2 ButtonSize = new Vector2(148, 44);

        public Action DisplayAllButtonVisibilityChanged { get; set; }

        /// <summary>
        /// Starts true to match DisplayAllButton.Hidden = true in Initialize, so Update raises no
        /// event until the button's visibility actually changes.
        /// </summary>
        private bool displayAllButtonHidden = true;

        /// <summary>
        /// Starts false, so a first ShowEmpty(false) returns early without touching any view.
        /// </summary>
        private bool showEmpty = false;

        private bool showCrank;
        /// <summary>
        /// Read by Initialize, LayoutChildren and ShowEmpty to decide whether the crank row is
        /// active and gets a slot in the layout.
        /// </summary>
        public virtual bool ShowCrank
        {
            get => showCrank;
            set { }
        }

        private bool showCalibration;
        /// <summary>
        /// Read the same way as ShowCrank, but for the calibration row.
        /// </summary>
        public virtual bool ShowCalibration
        {
            get => showCalibration;
            set { }
        }

        public SelectedDeviceViewController Controller { get; set; }

        protected HWInfoView InfoView;

        public UIButton DebugButton;
        private UILabel debugSupportsGearingLabel;
        private bool showDebugSupportsGearing = false;
        /// <summary>
        /// A change only marks the layout dirty; LayoutChildren then reapplies the label's Hidden
        /// flag and position.
        /// </summary>
        public virtual bool ShowDebugSupportsGearing
        {
            get => showDebugSupportsGearing;
            set
            {
                if (value == showDebugSupportsGearing) { return; }

                showDebugSupportsGearing = value;
                NeedsLayoutChildren = true;
            }
        }
        private bool showDebugButton = false;

        /// <summary>
        /// Adds the controller to the same game object; Initialize dereferences Controller directly
        /// (BuildConfig and the debug listener), so it must be assigned before Initialize runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Controller = gameObject.AddComponent<SelectedDeviceViewController>();
        }

        /// <summary>
        /// Polls the display-all button every frame and raises DisplayAllButtonVisibilityChanged
        /// once per transition, whichever code changed its Hidden flag.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (DisplayAllButton.Hidden != displayAllButtonHidden)
            {
                displayAllButtonHidden = DisplayAllButton.Hidden;
                DisplayAllButtonVisibilityChanged?.Invoke();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16);

            BackgroundColor = Colors.Yellow;

            #region Header
            nameLabel.Height = LabelHeight;
            nameLabel.FontSize = 25;
            // The name shrinks from 25 down to 16 points to fit, and truncates vertically instead
            // of growing taller.
            nameLabel.EnableAutoSizing = true;
            nameLabel.FontSizeMax = 25;
            nameLabel.FontSizeMin = 16;
            nameLabel.VerticalOverflow = UnityEngine.VerticalWrapMode.Truncate;
            nameLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Wrap;

            typeLabel.Height = LabelHeight;
            typeLabel.Alignment = TextAnchor.UpperLeft;

            connectionStatusLabel.BackgroundColor = Colors.White40;
            connectionStatusLabel.SetCornerRadius(8);


            #endregion Header

            #region SignalImageView, Battery

            batteryLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            batteryLabel.name = "batteryLabel";
            batteryLabel.Color = Colors.Black;
            batteryLabel.Alignment = TextAnchor.MiddleLeft;
            batteryLabel.Text = I18n.Settings.Get("deviceDetailBatteryLabel");

            batteryValueLabel = ImageLabelFactory.Create(transform);
            // Sized like the signal image, and LayoutChildren aligns its Top with the signal
            // image, so both sit in the same header row.
            batteryValueLabel.Size = signalImageView.Size;
            batteryValueLabel.name = "batteryValueLabel";
            batteryValueLabel.BackgroundColor = Colors.Black;
            batteryValueLabel.SetCornerRadius(float.MaxValue);
            batteryValueLabel.Label.Color = Colors.White;
            // Reuses BottomMargin (32 by default) as the side of the square inner label.
            batteryValueLabel.Label.Size = new Vector2(BottomMargin, BottomMargin);
            batteryValueLabel.Label.Alignment = TextAnchor.MiddleCenter;

            #endregion SignalImageView, Battery

            valuesView = UIRect.Create<DeviceValuesView>(transform, "valuesView");

            #region Crank length and calibration

            crankLabel = LabelFactory.Create(transform);
            crankLabel.name = "crankLabel";
            crankLabel.Size = new Vector2(150, 50);
            crankLabel.Color = Colors.Black;
            crankLabel.Alignment = TextAnchor.MiddleLeft;
            crankLabel.Text = I18n.Settings.Get("deviceCrankLengthLabel");

            crankInputField = InputFieldFactory.Create(transform, InputFieldSize.Plain, TextAnchor.MiddleCenter);
            crankInputField.name = "crankInputField";
            crankInputField.Size = new Vector2(81f, ButtonSize.y);

            crankButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceCrankConfirmButton"), null);
            crankButton.name = "crankButton";
            crankButton.Size = ButtonSize;
            // The lambda reads crankInputField.Text when clicked, so it sends whatever the user
            // has typed at that moment.
            crankButton.OnClick.AddListener(() => { Controller.SetCrankLength(crankInputField.Text); });

            // One indicator is shared by the crank input field and the crank button;
            // SetRequestCrankRunning and SetSetCrankRunning retarget it before showing it.
            crankIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);

            ShowCrankLengthViews(ShowCrank);

            calibrationLabel = LabelFactory.Create(transform);
            calibrationLabel.name = "calibrationLabel";
            calibrationLabel.Size = new Vector2(225, 50);
            calibrationLabel.Alignment = TextAnchor.MiddleLeft;
            calibrationLabel.Color = Colors.Black;
            calibrationLabel.Text = I18n.Settings.Get("deviceCalibrationLabel");


            CalibrationButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceCalibrationButton"), null);
            CalibrationButton.name = "CalibrationButton";
            CalibrationButton.Size = ButtonSize;
            CalibrationButton.OnClick.AddListener(() => { Controller.NavigateToCalibrationScreen(); });

            ShowCalibrationViews(ShowCalibration);

            #endregion Crank and calibration

            #region Change trainer

            ChangeTrainerButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("changeTrainer"), null);
            ChangeTrainerButton.name = "ChangeTrainerButton";
            ChangeTrainerButton.Size = ButtonSize;
            ChangeTrainerButton.OnClick.AddListener(() => { Controller.NavigateToTrainerSelectionScreen(); });

            // ShowTrainer comes from the base view; this call applies its initial value to the
            // trainer labels and ChangeTrainerButton.
            ShowClassicTrainerViews(ShowTrainer);

            #endregion Change trainer

            debugSupportsGearingLabel = LabelFactory.Create(transform);
            debugSupportsGearingLabel.name = "debugSupportsGearingLabel";
            debugSupportsGearingLabel.Alignment = TextAnchor.MiddleLeft;
            debugSupportsGearingLabel.Color = Colors.Black;

            DisconnectButton = ButtonFactory.CreateBlack(transform, I18n.Settings.Get("deviceDetailDisconnectButton"));
            DisconnectButton.name = "DisconnectButton";
            DisconnectButton.Size = ButtonSize;
            DisconnectButton.OnClick.AddListener(OnDisconnectButtonClicked);

            emptyLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            emptyLabel.name = "emptyLabel";
            emptyLabel.Color = Colors.Black;
            emptyLabel.Alignment = TextAnchor.MiddleCenter;
            emptyLabel.Text = I18n.Settings.Get("deviceDetailNotSelectedLabel");
            // Stays hidden until ShowEmpty(true) is called.
            emptyLabel.Hidden = true;

            filterLabel = LabelFactory.Create(transform);
            filterLabel.name = "filterLabel";
            filterLabel.Color = Colors.Black;
            filterLabel.Alignment = TextAnchor.MiddleCenter;
            filterLabel.Hidden = true;

            DisplayAllButton = ButtonFactory.CreateBlack(transform, I18n.Settings.Get("deviceScanDisplayAll"));
            DisplayAllButton.name = "DisplayAllButton";
            DisplayAllButton.Size = ButtonSize;
            DisplayAllButton.Hidden = true;
            DisplayAllButton.OnClick.AddListener(OnDisplayAllClick);

            // debug
            DebugButton = ButtonFactory.CreateBlack(transform, "Test trainer");
            DebugButton.name = "DebugButton";
            DebugButton.Size = ButtonSize;
            // The method group is bound to the Controller instance that exists at this point.
            DebugButton.OnClick.AddListener(Controller.NavigateToDebugScreen);

            // The build configuration selects the info view subtype; both are stored as HWInfoView
            // and used through the same calls.
            if (Controller.BuildConfig.IsLorvavoApp)
            {
                InfoView = UIRect.Create<Sydenor.UI.Device.Lorvavo.HWInfoViewLorvavo>(transform, "HWInfoViewLorvavo");
            }
            else
            {
                InfoView = UIRect.Create<HWInfoView>(transform, "HWInfoView");
            }

            // Keeps the info view from catching pointer raycasts, so it does not block input to
            // the elements behind it.
            InfoView.RaycastTarget = false;
        }

        /// <summary>
        /// Lays out the header as a centered stack (icon, name, type, status pill), places signal
        /// and battery beside the pill, and then fills optional rows downward from the values view.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            #region Header
            iconImage.CenterX = Width / 2;
            iconImage.Top = TopMargin;

            nameLabel.TrimSize();
            nameLabel.CenterX = Width / 2;
            nameLabel.Top = iconImage.Bottom + 10f;

            typeLabel.TrimSize();
            typeLabel.CenterX = Width / 2;
            typeLabel.Top = nameLabel.Bottom;

            signalImageView.Left = SideMargin;

            connectionStatusLabel.TrimSize();
            // Pads the pill around its text by 24 horizontally and 8 vertically; for example, a
            // 100x20 label gives a 124x28 pill.
            connectionStatusLabel.Width = connectionStatusLabel.Label.Width + 24;
            connectionStatusLabel.Height = connectionStatusLabel.Label.Height + 8;

            connectionStatusLabel.CenterX = Width / 2;
            connectionStatusLabel.Top = typeLabel.Bottom + VerticalSpace;

            // Signal and battery are centered vertically on the status pill, so the three form one
            // row.
            signalImageView.CenterY = connectionStatusLabel.CenterY;

            batteryLabel.TrimSize();
            batteryLabel.Right = Width - SideMargin;
            batteryLabel.Top = connectionStatusLabel.Top;

            batteryValueLabel.Right = batteryLabel.Left - 15;
            batteryValueLabel.Top = signalImageView.Top;
            #endregion Header

            valuesView.Size = new Vector2(Width, 80);
            valuesView.Top = signalImageView.Bottom + VerticalSpace;
            valuesView.CenterX = Width / 2;

            float y = valuesView.Bottom;


            // y becomes the center of the first optional row; with the default VerticalSpace of 24
            // it is 73 below the values view.
            y += 2 * VerticalSpace + 25;

            if (ShowCrank)
            {
                crankLabel.Left = SideMargin;
                crankLabel.CenterY = y;

                crankInputField.CenterX = Width * 0.5f;
                crankInputField.CenterY = y;

                crankButton.Right = Width - SideMargin;
                crankButton.CenterY = y;

                // Each row advances by VerticalSpace + 50 (74 by default), which fits the 50-high
                // labels.
                y += VerticalSpace + 50;

            }

            if (ShowCalibration)
            {
                calibrationLabel.Left = SideMargin;
                calibrationLabel.CenterY = y;

                CalibrationButton.Right = Width - SideMargin;
                CalibrationButton.CenterY = y;

                y += VerticalSpace + 50;

            }

            if (ShowTrainer)
            {

                classicTrainerLabel.Left = SideMargin;
                // Stacks the two labels around y: the trainer label is centered half a tire-label
                // height above y and the tire label half a trainer-label height below it. With
                // both 20 high, the centers are at y-10 and y+10 and the labels meet at y.
                classicTrainerLabel.CenterY = y - tireSizeLabel.Height / 2;

                tireSizeLabel.Left = 2 * SideMargin;
                tireSizeLabel.CenterY = y + classicTrainerLabel.Height / 2;

                ChangeTrainerButton.Right = Width - SideMargin;
                ChangeTrainerButton.CenterY = y;

                y += VerticalSpace + tireSizeLabel.Height + classicTrainerLabel.Height;
            }

            // Reapplied on every layout from ShowDebugSupportsGearing alone, so whichever runs
            // last, this or ShowEmpty, decides the label's visibility.
            debugSupportsGearingLabel.Hidden = !ShowDebugSupportsGearing;
            if (ShowDebugSupportsGearing)
            {
                debugSupportsGearingLabel.Size = new Vector2(225, 50);
                debugSupportsGearingLabel.Left = SideMargin;
                debugSupportsGearingLabel.CenterY = y;
            }

            // Pinned to the bottom-right corner, with a 32 right inset and BottomMargin below.
            DisconnectButton.Right = Width - 32;
            DisconnectButton.Bottom = Height - BottomMargin;

            // Positioned only while it is still a child of this transform; once reparented, its
            // layout is left alone.
            if (InfoView.Parent == transform)
            {
                InfoView.Size = new Vector2(Width - 2 * SideMargin, 125);
                InfoView.Left = SideMargin;
                // Sits 1.5 × VerticalSpace (36 by default) above the disconnect button.
                InfoView.Bottom = DisconnectButton.Top - 1.5f * VerticalSpace;
            }

            // The empty-state labels wrap within the width minus both side margins.
            emptyLabel.TrimSize(Width - 2 * SideMargin);
            emptyLabel.CenterX = Width * 0.5f;

            filterLabel.TrimSize(emptyLabel.Width);
            filterLabel.CenterX = Width * 0.5f;

            DisplayAllButton.CenterX = filterLabel.CenterX;
            // The display-all button is centered at 80% of the height.
            DisplayAllButton.CenterY = Height * 0.8f;

            // Splits the gap between the icon and the display-all button into three equal spaces
            // around the two labels. For example, with icon bottom 200, button top 500 and labels
            // 40 and 20 high, space is (300 - 60) / 3 = 80, so the labels start at 280 and 400.
            float space = ((DisplayAllButton.Top - iconImage.Bottom) - (emptyLabel.Height + filterLabel.Height)) / 3;

            emptyLabel.Top = iconImage.Bottom + space;
            filterLabel.Top = emptyLabel.Bottom + space;

            // Bottom-left corner, mirroring the disconnect button on the right.
            DebugButton.Left = SideMargin;
            DebugButton.Bottom = Height - BottomMargin;
        }

        /// <summary>
        /// SetValueUnits turns nulls into empty strings for each slot, SetBattery(null) hides both
        /// battery views, and the info view clears itself.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            for (int i = 0; i < ValueCount; i++)
            {
                SetValueUnits(i, null, null);
            }

            SetBattery(null);

            InfoView.Clear();
        }

        /// <summary>
        /// Switches between the device details and the empty placeholder. A repeated call with the
        /// same state returns early.
        /// </summary>
        public void ShowEmpty(bool showEmpty = true)
        {
            if (this.showEmpty == showEmpty)
            {
                return;
            }

            this.showEmpty = showEmpty;

            nameLabel.Hidden = showEmpty;
            typeLabel.Hidden = showEmpty;
            // The signal icon also stays hidden when no signal strength is known.
            signalImageView.Hidden = showEmpty || SignalStrength == null;
            connectionStatusLabel.Hidden = showEmpty;
            batteryValueLabel.Hidden = showEmpty;
            batteryLabel.Hidden = showEmpty;

            DisconnectButton.Hidden = showEmpty;

            // Optional rows come back only if their own flags are set, so leaving the empty state
            // does not reveal rows that were never enabled.
            ShowCrankLengthViews(!showEmpty && ShowCrank);
            ShowCalibrationViews(!showEmpty && ShowCalibration);

            ShowClassicTrainerViews(!showEmpty && ShowTrainer);

            valuesView.Hidden = showEmpty;

            emptyLabel.Hidden = !showEmpty;
            // The filter text and display-all button appear only in the empty state, and only
            // until display-all has been clicked.
            filterLabel.Hidden = !showEmpty || displayAllClicked;
            DisplayAllButton.Hidden = !showEmpty || displayAllClicked;

            // keep empty
            iconImage.Hidden = false;

            // debug only
            debugSupportsGearingLabel.Hidden = !Debug || showEmpty || !ShowDebugSupportsGearing;
            // Uses the same rule as ShowDebugButton, so both methods agree on the button's
            // visibility.
            DebugButton.Hidden = !Debug || showEmpty || !showDebugButton;

            InfoView.ShowEmpty(showEmpty);
        }

        protected virtual void ShowCrankLengthViews(bool show)
        {
            crankLabel.Active = show;
            crankInputField.Active = show;
            crankButton.Active = show;
        }

        protected virtual void ShowCalibrationViews(bool show)
        {
            calibrationLabel.Active = show;
            CalibrationButton.Active = show;
        }

        protected override void ShowClassicTrainerViews(bool show)
        {
            base.ShowClassicTrainerViews(show);
            ChangeTrainerButton.Active = show;
        }

        /// <summary>
        /// The filter description embeds the source type's display name, so the empty-state text
        /// names the filtered device kind.
        /// </summary>
        public override void SetSourceType(DeviceSourceType value)
        {
            base.SetSourceType(value);

            filterLabel.Text = I18n.Settings.Get("deviceScanFilterDescription", value.DisplayName());
        }

        /// <summary>
        /// A non-null array is read as [value, units] and needs at least two elements, or indexing
        /// throws IndexOutOfRangeException; null clears the slot.
        /// </summary>
        public virtual void SetValueUnits(int index, string[] valueUnit)
        {
            SetValueUnits(index, valueUnit != null ? valueUnit[0] : null, valueUnit != null ? valueUnit[1] : null);
        }

        /// <summary>
        /// Out-of-range indexes are logged and ignored. Nulls become empty strings and units are
        /// upper-cased; for example, ("85", "rpm") shows 85 RPM.
        /// </summary>
        public virtual void SetValueUnits(int index, string value, string units)
        {
            if (index < 0 || index >= ValueCount)
            {
                log.Warn($"Index {index} out of bounds, should be <0;{ValueCount}), ignoring");
                return;
            }

            valuesView.SetValueUnits(index, value ?? "", units?.ToUpper() ?? "");
        }

        /// <summary>
        /// Null hides both battery views; any non-null value shows them with that text.
        /// </summary>
        public void SetBattery(string value)
        {
            if (value == null)
            {
                batteryLabel.Hidden = true;
                batteryValueLabel.Hidden = true;
                return;
            }

            batteryLabel.Hidden = false;
            batteryValueLabel.Hidden = false;

            batteryValueLabel.Text = value;
        }

        /// <summary>
        /// Empties the crank input field so the next entry starts blank.
        /// </summary>
        public void SetCrankLength(double value)
        {
            crankInputField.Text = "";
        }

        /// <summary>
        /// Attaches the shared indicator to the input field before showing or hiding it; a later
        /// SetSetCrankRunning call moves it to the button.
        /// </summary>
        public void SetRequestCrankRunning(bool running)
        {
            crankIndicator.SetTarget(crankInputField);

            if (running)
            {
                crankIndicator.Show();
            }
            else
            {
                crankIndicator.Hide();

            }
        }
        /// <summary>
        /// Same as SetRequestCrankRunning, but attaches the indicator to the crank button.
        /// </summary>
        public void SetSetCrankRunning(bool running)
        {
            crankIndicator.SetTarget(crankButton);

            if (running)
            {
                crankIndicator.Show();
            }
            else
            {
                crankIndicator.Hide();
            }
        }

        /// <summary>
        /// The gear is shown only when gearing is supported; it is formatted to two decimals, so
        /// 2.5 shows as Current gear: 2.50.
        /// </summary>
        public void SetDebugSupportsGearing(bool supports, double? gear = null)
        {
            if(supports && gear.HasValue)
            {
                debugSupportsGearingLabel.Text = $"Current gear: {gear.Value:0.00}";
            } else if(supports)
            {
                debugSupportsGearingLabel.Text = $"Supports gearing";
            }
            else
            {
                debugSupportsGearingLabel.Text = $"Does not support gearing";
            }
        }

        /// <summary>
        /// Recomputes visibility with the same rule as ShowEmpty and reuses
        /// DisplayAllButtonVisibilityChanged, raising it only when the Hidden state actually flips.
        /// </summary>
        public void ShowDebugButton(bool show)
        {
            bool oldHidden = DebugButton.Hidden;
            showDebugButton = show;
            DebugButton.Hidden = !Debug || showEmpty || !showDebugButton;
            if(oldHidden != DebugButton.Hidden)
            {
                DisplayAllButtonVisibilityChanged?.Invoke();
            }
        }

        #region Event Handlers
        /// <summary>
        /// Sets the persistent flag before asking the controller to list all sensors, so the
        /// placeholder controls stay hidden from now on.
        /// </summary>
        private void OnDisplayAllClick()
        {
            displayAllClicked = true;
            filterLabel.Hidden = true;
            DisplayAllButton.Hidden = true;
            Controller.DisplayAllSensors();
        }

        /// <summary>
        /// Does nothing while no DisconnectButtonAction is assigned.
        /// </summary>
        private void OnDisconnectButtonClicked()
        {
            DisconnectButtonAction?.Invoke();
        }
        #endregion Event Handlers

        /// <summary>
        /// This and the following setters forward to InfoView, which Initialize creates, so they
        /// must not be called before Initialize.
        /// </summary>
        public void SetManufacturer(string value)
        {
            InfoView.SetManufacturer(value);
        }

        public void SetFwRevision(string value)
        {
            InfoView.SetFwRevision(value);
        }

        public void SetSwRevision(string value)
        {
            InfoView.SetSwRevision(value);
        }

        public void SetHwRevision(string value)
        {
            InfoView.SetHwRevision(value);
        }

        public void SetSerial(string value)
        {
            InfoView.SetSerial(value);
        }

        public void SetModel(string value)
        {
            InfoView.SetModel(value);
        }

        public void SetLocation(string value)
        {
            InfoView.SetLocation(value);
        }
    }
}
