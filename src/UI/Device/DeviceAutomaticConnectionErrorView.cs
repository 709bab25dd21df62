/*
 * Shows the failed state of the automatic connection: an error illustration, a message and a
 * manual-selection button stacked in a centered column. The button forwards clicks to
 * SelectManuallyButtonAction when the owning screen has set it, and a display analytics event is
 * sent on initialize.
 */
using System;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    using Factories;
    using RemoteAnalytics;
    using Backend.Utils.Threading;
    
    public class DeviceAutomaticConnectionErrorView : UIView
    {
        private const float VerticalSpace = 32;

        private UIImage image;
        private UILabel label;

        public UIButton SelectManuallyButton;
        public Action SelectManuallyButtonAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            this.GetAnalytics().GetElementDisplayEvent(nameof(DeviceAutomaticConnectionErrorView)).SendAsync().AsyncCall();

            image = Create<UIImage>(transform, "image");
            image.Size = new Vector2(200, 200);
            image.Sprite = Resources.Load<Sprite>("Images/Workouts/ilu-empty-state-error");
            image.PreserveAspect = true;

            label = LabelFactory.Create(transform, I18n.Other.Get("deviceAutoConnectErrorMessage"),
                28);
            label.name = nameof(label);
            label.Font = Fonts.WorkSansBold;
            label.TrimSize();

            SelectManuallyButton = ButtonFactory.CreateOnBoardingSecondary(transform,
                I18n.Other.Get("deviceAutoConnectButtonSelectManually"), nameof(SelectManuallyButton));
            SelectManuallyButton.OnClick.AddListener(() =>
            {
                SelectManuallyButtonAction?.Invoke();
            });
            SelectManuallyButton.GetAnalytics()
                .Init("AutoconnectUnsuccessful_SelectManually", $"{nameof(DeviceAutomaticConnectionErrorView)}_{nameof(SelectManuallyButton)}");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The image ends at the vertical middle, so it fills part of the upper half. The label
            // and the button then follow 32 px apart. Example: Height 800 puts the image at 200 to
            // 400 and the label top at 432.
            image.CenterX = Width * 0.5f;
            image.Bottom = Height * 0.5f;

            label.Top = image.Bottom + VerticalSpace;
            label.CenterX = image.CenterX;

            SelectManuallyButton.Top = label.Bottom + VerticalSpace;
            SelectManuallyButton.CenterX = label.CenterX;
        }
    }
}
