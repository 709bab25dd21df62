/*
 * Builds the success state of the automatic connection: logo, headline, message, a white rounded
 * card holding a cyclist icon, the device name and a green connected badge, and two buttons.
 * Initialize creates and styles every child once and sends a display analytics event. SetDevice
 * fills in the device name. LayoutChildren positions everything from the view's current size. The
 * buttons do nothing themselves; clicks forward to the public Action properties that the owning
 * screen assigns, and a null action is ignored.
 */
using System;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    using Factories;
    using RemoteAnalytics;
    using Backend.Utils.Threading;
    
    public class DeviceAutomaticConnectionConnectedView : UIView
    {
        private UILabel connectedLabel;
        private UIView connectedLabelBackground;
        private UIView deviceBackground;
        private UILabel deviceLabel;
        private UILabel headlineLabel;
        private UIImage iconConnected;
        private UIImage logoImage;
        private UILabel messageLabel;

        public UIButton ConnectedContinueButton;
        /// <summary>
        /// Read at click time, so the owner can assign it any time after Initialize.
        /// </summary>
        public Action ConnectedContinueButtonAction { get; set; }

        public UIButton SelectManuallyButton;
        public Action SelectManuallyButtonAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            
            // Fire-and-forget analytics event sent once when the view initializes.
            this.GetAnalytics().GetElementDisplayEvent(nameof(DeviceAutomaticConnectionConnectedView)).SendAsync().AsyncCall();

            logoImage = Create<UIImage>(transform, "logoImage");
            logoImage.Sprite = Resources.Load<Sprite>("Images/sydenorLogoSmall");
            logoImage.Size = new Vector2(140, 20);

            headlineLabel = LabelFactory.Create(transform, I18n.Other.Get("deviceAutoConnectConnectedHeadline"),
                40, Fonts.WorkSansBold);
            headlineLabel.name = nameof(headlineLabel);
            headlineLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            headlineLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            headlineLabel.Alignment = TextAnchor.UpperLeft;

            messageLabel = LabelFactory.Create(transform, I18n.Other.Get("deviceAutoConnectConnectedMessage"),
                28, Fonts.WorkSansBold);
            messageLabel.name = nameof(messageLabel);
            messageLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            messageLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            messageLabel.Alignment = TextAnchor.UpperLeft;

            deviceBackground = Create<UIView>(transform, "deviceBackground");
            deviceBackground.BackgroundColor = Colors.White;
            deviceBackground.SetCornerRadius(16);

            // Created under the card's transform, so its Position in LayoutChildren is relative to
            // the card.
            iconConnected = Create<UIImage>(deviceBackground.transform, "logoImage");
            iconConnected.Sprite = Resources.Load<Sprite>("Images/Icons/icon-cyclist");
            iconConnected.PreserveAspect = true;
            iconConnected.Size = new Vector2(40, 40);
            iconConnected.Color = Colors.Black;

            // Created without text; SetDevice supplies the name later.
            deviceLabel = LabelFactory.Create(deviceBackground.transform, 24, Fonts.WorkSansBold);
            deviceLabel.name = nameof(deviceLabel);
            deviceLabel.Color = Colors.Black;
            deviceLabel.TrimSize();

            connectedLabelBackground = Create<UIView>(deviceBackground.transform, "connectedLabelBackground");
            connectedLabelBackground.BackgroundColor = Colors.Green;
            connectedLabelBackground.SetCornerRadius(4);

            connectedLabel = LabelFactory.Create(connectedLabelBackground.transform,
                I18n.Other.Get("deviceAutoConnectConnectedIndicator"), 14, Fonts.WorkSansBold);
            connectedLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            connectedLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            connectedLabel.name = nameof(connectedLabel);
            connectedLabel.Color = Colors.Black;
            // Badge is the label size plus 4 px padding on each side; LayoutChildren recomputes it
            // after trimming the label again.
            connectedLabelBackground.Size = connectedLabel.Size + new Vector2(8, 8);

            SelectManuallyButton = ButtonFactory.CreateOnBoardingSecondary(transform,
                I18n.Other.Get("deviceAutoConnectButtonSelectManually"), nameof(SelectManuallyButton));
            SelectManuallyButton.OnClick.AddListener(() =>
            {
                SelectManuallyButtonAction?.Invoke();
            });
            // Gives the button an analytics event name and an element id built from the view and
            // button names.
            SelectManuallyButton.GetAnalytics()
                .Init("CongratulationsReadyToRide_SelectManually", $"{nameof(DeviceAutomaticConnectionConnectedView)}_{nameof(SelectManuallyButton)}");

            ConnectedContinueButton = ButtonFactory.Create(transform, I18n.Other.Get("deviceAutoConnectButtonLetsStart"),
                null, ButtonSize.Plain, ButtonStyle.Round);
            ConnectedContinueButton.BackgroundColor = Colors.Green;
            ConnectedContinueButton.name = nameof(ConnectedContinueButton);
            // The insets are set before SetPreferredWidth so the width is computed with their
            // final values.
            ConnectedContinueButton.LeftInset = ConnectedContinueButton.RightInset = 24;
            ConnectedContinueButton.SetPreferredWidth();
            ConnectedContinueButton.OnClick.AddListener(() => { ConnectedContinueButtonAction?.Invoke(); });
            ConnectedContinueButton.GetAnalytics()
                .Init("CongratulationsReadyToRide_LetsBegin", $"{nameof(DeviceAutomaticConnectionConnectedView)}_{nameof(ConnectedContinueButton)}");
        }

        /// <summary>
        /// TrimSize after the text changes keeps the label height current, because LayoutChildren
        /// centers the label vertically by that height.
        /// </summary>
        public void SetDevice(string deviceName)
        {
            deviceLabel.Text = deviceName;
            deviceLabel.TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Content starts 72 px from the left, and every width of Width - 144 leaves the same
            // 72 px on the right. Example: Width 1080 gives labels and card 936 px wide.
            logoImage.Position = new Vector2(72, 101);

            headlineLabel.TrimSize(Width - 144);
            headlineLabel.Left = logoImage.Left;
            headlineLabel.Top = logoImage.Bottom + 24;

            messageLabel.TrimSize(Width - 144);
            messageLabel.Left = headlineLabel.Left;
            messageLabel.Top = headlineLabel.Bottom + 24;
            
            deviceBackground.Left = messageLabel.Left;
            deviceBackground.Top = messageLabel.Bottom + 56;
            deviceBackground.Size = new Vector2(Width - 144, 80);
            // Centers the 40 px icon in the 80 px card, so its top is (80 - 40) / 2 = 20; the name
            // label is centered the same way at x = 88.
            iconConnected.Position = new Vector2(24, (deviceBackground.Height - iconConnected.Height) / 2);
            deviceLabel.Position = new Vector2(88, (deviceBackground.Height - deviceLabel.Height) / 2);
            
            connectedLabel.TrimSize();
            connectedLabelBackground.Size = connectedLabel.Size + new Vector2(8, 8);
            // Right-aligns the badge 28 px inside the card's right edge and centers it vertically.
            connectedLabelBackground.Position = new Vector2(deviceBackground.Width - 28 - connectedLabelBackground.Width,
                (deviceBackground.Height - connectedLabelBackground.Height) / 2);
            // Badge coordinates are local, so half the background size is its center.
            connectedLabel.Center = connectedLabelBackground.Size / 2;

            // Both buttons sit on a baseline 72 px above the bottom: manual selection on the left
            // content edge, continue on the right content edge.
            SelectManuallyButton.Left = messageLabel.Left;
            SelectManuallyButton.Bottom = Height - 72;

            ConnectedContinueButton.Right = messageLabel.Right;
            ConnectedContinueButton.Bottom = Height - 72;
        }
    }
}
