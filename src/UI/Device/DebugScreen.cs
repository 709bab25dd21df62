/*
 * Device debug view. It creates a title bar, a device info label, a row of power buttons around
 * the target and current power labels, a row of slope buttons around the target slope label, and a
 * priorities label, and adds its DebugScreenController in Awake. The buttons call the controller's
 * AddPower and AddSlope, and the controller writes text back each frame through the Set methods.
 * LayoutChildren places the power row above and the slope row below the middle of the screen, and
 * InitializeNavigation links the five buttons for directional input.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class DebugScreen : BaseScreen
    {
        public DebugScreenController Controller { get; private set; }
        private const int TitleHeight = 99;
        private DevicesTitleView titleView;
        private UILabel deviceInfoLabel;
        private UIButton powerPlusButton;
        private UIButton powerMinusButton;
        private UILabel targetPowerLabel;
        private UILabel currentPowerLabel;
        private UIButton slopePlusButton;
        private UIButton slopeMinusButton;
        private UILabel targetSlopeLabel;
        private UILabel prioritiesLabel;
        private UINavigation navigation;

        protected override void Awake()
        {
            base.Awake();
            // Adding the controller in Awake lets a caller hand the device to Controller.SetDevice
            // before the controller's Start runs.
            Controller = AddComponent<DebugScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();
            CloseOnEscape = true; // Enable escape key

            titleView = Create<DevicesTitleView>(transform, "titleView");
            titleView.SetTitle("Device Debug");
            titleView.CloseButtonAction = Close;
            titleView.Height = TitleHeight;

            deviceInfoLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            deviceInfoLabel.name = "deviceInfoLabel";
            deviceInfoLabel.Alignment = TextAnchor.MiddleLeft;

            powerMinusButton = ButtonFactory.CreateGreen(transform, "-10 W");
            powerMinusButton.name = "powerMinusButton";
            powerMinusButton.Size = new UnityEngine.Vector2(200, 100);
            powerMinusButton.Label.FontSize = 36;
            // Each press changes the target power by 10 W and switches the controller to power
            // mode.
            powerMinusButton.OnClick.AddListener(() => Controller.AddPower(-10));

            powerPlusButton = ButtonFactory.CreateOrange(transform, "+10 W");
            powerPlusButton.name = "powerPlusButton";
            powerPlusButton.Size = new UnityEngine.Vector2(200, 100);
            powerPlusButton.Label.FontSize = 36;
            powerPlusButton.OnClick.AddListener(() => Controller.AddPower(10));

            currentPowerLabel = LabelFactory.Create(transform, 36, FontTypeFace.Proportional);
            currentPowerLabel.name = "currentPowerLabel";
            currentPowerLabel.Alignment = TextAnchor.MiddleCenter;
            currentPowerLabel.Size = new UnityEngine.Vector2(150, 50);

            targetPowerLabel = LabelFactory.Create(transform, 36, FontTypeFace.Proportional);
            targetPowerLabel.name = "targetPowerLabel";
            targetPowerLabel.Alignment = TextAnchor.MiddleCenter;
            targetPowerLabel.Size = new UnityEngine.Vector2(150, 50);

            slopeMinusButton = ButtonFactory.CreateGreen(transform, "-1%");
            slopeMinusButton.name = "slopeMinusButton";
            slopeMinusButton.Size = new UnityEngine.Vector2(200, 100);
            slopeMinusButton.Label.FontSize = 36;
            // Each press changes the slope by 0.01, which is one percent, and switches the
            // controller to slope mode.
            slopeMinusButton.OnClick.AddListener(() => Controller.AddSlope(-0.01));

            slopePlusButton = ButtonFactory.CreateOrange(transform, "+1%");
            slopePlusButton.name = "slopePlusButton";
            slopePlusButton.Size = new UnityEngine.Vector2(200, 100);
            slopePlusButton.Label.FontSize = 36;
            slopePlusButton.OnClick.AddListener(() => Controller.AddSlope(0.01));

            targetSlopeLabel = LabelFactory.Create(transform, 36, FontTypeFace.Proportional);
            targetSlopeLabel.name = "targetSlopeLabel";
            targetSlopeLabel.Alignment = TextAnchor.MiddleCenter;
            targetSlopeLabel.Size = new UnityEngine.Vector2(100, 100);

            prioritiesLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            prioritiesLabel.name = "prioritiesLabel";
            prioritiesLabel.Alignment = TextAnchor.MiddleLeft;

            InitializeNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            titleView.Width = Width;

            deviceInfoLabel.CenterX = Width * 0.5f;
            deviceInfoLabel.Top = 120;
            // The info label fills the space between y 120 and the top of the power row; for a
            // screen 1000 high: 500 - 50 - 50 - 120 = 280.
            deviceInfoLabel.Height = Height * 0.5f - 50f - targetPowerLabel.Height - 120;

            // The target label ends at the screen's centre and the current label starts there, so
            // the pair straddles the middle, with the minus button on its left and the plus button
            // on its right.
            targetPowerLabel.Right = Width * 0.5f;
            // The power row ends 50 above the middle and the slope row starts 50 below it.
            targetPowerLabel.Bottom = Height * 0.5f - 50f;

            currentPowerLabel.Left = targetPowerLabel.Right;
            currentPowerLabel.CenterY = targetPowerLabel.CenterY;

            powerMinusButton.Right = targetPowerLabel.Left;
            powerMinusButton.CenterY = targetPowerLabel.CenterY;

            powerPlusButton.Left = currentPowerLabel.Right;
            powerPlusButton.CenterY = currentPowerLabel.CenterY;

            targetSlopeLabel.CenterX = Width * 0.5f;
            targetSlopeLabel.Top = Height * 0.5f + 50f;

            // The slope buttons reuse the power buttons' horizontal edges, so both rows line up in
            // columns.
            slopeMinusButton.Right = powerMinusButton.Right;
            slopeMinusButton.CenterY = targetSlopeLabel.CenterY;

            slopePlusButton.Left = powerPlusButton.Left;
            slopePlusButton.CenterY = targetSlopeLabel.CenterY;

            prioritiesLabel.CenterX = Width * 0.5f;
            prioritiesLabel.Bottom = Height - 20;
        }

        public override void Close()
        {
            base.Close();
        }

        public void SetDeviceInfo(string info)
        {
            deviceInfoLabel.Text = info;
            // TrimSize fits the label to its new text, and a layout pass is requested because
            // LayoutChildren centres the label using its size.
            deviceInfoLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public void SetCurrentPower(string power)
        {
            currentPowerLabel.Text = power;
        }

        public void SetTargetPower(string power)
        {
            targetPowerLabel.Text = power;
        }

        public void SetTargetSlope(string power)
        {
            targetSlopeLabel.Text = power;
        }

        public void SetPriorities(string priorities)
        {
            prioritiesLabel.Text = priorities;
            prioritiesLabel.TrimSize();
            // The label is resized to its text and laid out again so it stays centred with its
            // bottom 20 above the screen edge.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Links are built only when the UINavigation component comes up enabled; otherwise the
        /// method returns with no links.
        /// </summary>
        private void InitializeNavigation()
        {
            navigation = AddComponent<UINavigation>();
            if (!navigation.enabled)
            {
                return;
            }

            var closeButtonNode = navigation.Add(titleView.CloseButton.ButtonComponent);
            var powerMinusButtonNode = navigation.Add(powerMinusButton.ButtonComponent);
            var powerPlusButtonNode = navigation.Add(powerPlusButton.ButtonComponent);
            var slopeMinusButtonNode = navigation.Add(slopeMinusButton.ButtonComponent);
            var slopePlusButtonNode = navigation.Add(slopePlusButton.ButtonComponent);

            // The buttons form two columns with power above slope; the close button sits above
            // both power buttons, and down from it lands on the plus button.
            closeButtonNode.Down(powerPlusButtonNode);
            powerMinusButtonNode.Down(slopeMinusButtonNode).Up(closeButtonNode).Right(powerPlusButtonNode);
            powerPlusButtonNode.Down(slopePlusButtonNode).Up(closeButtonNode).Left(powerMinusButtonNode);
            slopeMinusButtonNode.Up(powerMinusButtonNode).Right(slopePlusButtonNode);
            slopePlusButtonNode.Up(powerPlusButtonNode).Left(slopeMinusButtonNode);

            // Focus starts on the close button, and UpdateTopology runs after all links are set.
            navigation.Default = closeButtonNode;
            navigation.UpdateTopology();
        }
    }
}
