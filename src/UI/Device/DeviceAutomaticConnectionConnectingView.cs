/*
 * Shows the in-progress state of the automatic connection: a 252 px loading indicator, a caption
 * and a button to skip to manual selection. Clicking the button calls SelectManuallyButtonAction
 * if the owning screen has set it, and a display analytics event is sent when the view
 * initializes.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common.LoadingIndicator;
using UnityEngine;

namespace Sydenor.UI.Device
{
    using RemoteAnalytics;
    using Backend.Utils.Threading;
    
    public class DeviceAutomaticConnectionConnectingView : UIView
    {
        private const float VerticalSpace = 32;

        private UILabel label;
        private LoadingIndicatorView loadingIndicatorView;

        public UIButton SelectManuallyButton;
        public Action SelectManuallyButtonAction { get; set; } 

        protected override void Initialize()
        {
            base.Initialize();

            this.GetAnalytics().GetElementDisplayEvent(nameof(DeviceAutomaticConnectionConnectingView)).SendAsync().AsyncCall();

            loadingIndicatorView = Create<LoadingIndicatorView>(transform);
            loadingIndicatorView.Size = new Vector2(252, 252);

            label = LabelFactory.Create(transform, I18n.Other.Get("deviceAutoConnectAutoConnectingLabel"),
                28);
            label.name = nameof(label);
            label.Font = Fonts.WorkSansBold;
            label.TrimSize();

            SelectManuallyButton = ButtonFactory.CreateOnBoardingSecondary(transform,
                I18n.Other.Get("deviceAutoConnectButtonSkipSelectManually"), nameof(SelectManuallyButton));
            SelectManuallyButton.OnClick.AddListener(() =>
            {
                SelectManuallyButtonAction?.Invoke();
            });
            SelectManuallyButton.GetAnalytics()
                .Init("Autoconnecting_SkipAndSelectManually", $"{nameof(DeviceAutomaticConnectionConnectingView)}_SkipAndSelectManuallyButton");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The indicator is centered horizontally and raised 32 px above the middle, and the
            // caption's top sits 32 px above the indicator's bottom, overlapping its lower part.
            // Example: Height 800 puts the center at y 368, the bottom at 494 and the caption top
            // at 462.
            loadingIndicatorView.Center = new Vector2(Width * 0.5f, Height * 0.5f - VerticalSpace);
            label.Top = loadingIndicatorView.Bottom - VerticalSpace;
            label.CenterX = loadingIndicatorView.CenterX;

            // The button is anchored 72 px from the left and 72 px above the bottom.
            SelectManuallyButton.Left = 72;
            SelectManuallyButton.Bottom = Height - 72;
        }
    }
}
