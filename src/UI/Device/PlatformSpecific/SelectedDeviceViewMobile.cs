/*
 * Mobile selected-device panel. It hides the icon, tightens the margins and stacks name, type,
 * status, signal, battery and values from the top, with the disconnect button at the bottom. When
 * a crank, calibration or trainer section is shown, an info button appears beside the disconnect
 * button and the hardware info view is handed to the enclosing mobile scan screen's dialog;
 * otherwise the info view is taken back into this panel. UpdateView applies this after Initialize
 * and after each change of section visibility.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class SelectedDeviceViewMobile : SelectedDeviceViewBase
    {
        /// <summary>
        /// Set by the scan screen; a click on the info button passes this panel's InfoView to it.
        /// </summary>
        public Action<HWInfoView> ShowInfoAction;

        private UIButton showInfoButton;

        protected override int TopMargin => 15;
        protected override int BottomMargin => 15;
        protected override int VerticalSpace => 10;

        protected override void Initialize()
        {
            base.Initialize();

            iconImage.Hidden = true;
            
            showInfoButton = ButtonFactory.CreateBlack25(transform, I18n.Settings.Get("deviceInfoButton"), null,
                Factories.ButtonSize.Plain, ButtonStyle.Plain);
            showInfoButton.name = "showInfoButton";
            showInfoButton.Size = ButtonSize;
            
            // The null-conditional call makes a click before the action is wired do nothing.
            showInfoButton.OnClick.AddListener(() => {
                ShowInfoAction?.Invoke(InfoView);
            });
            
            showInfoButton.Size = ButtonSize;
            
            UpdateView();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            nameLabel.Top = TopMargin;
            
            typeLabel.Top = nameLabel.Bottom;
            
            connectionStatusLabel.Top = typeLabel.Bottom + VerticalSpace;
            
            signalImageView.CenterY = connectionStatusLabel.CenterY;

            batteryLabel.Top = connectionStatusLabel.Top;
            
            batteryValueLabel.Top = signalImageView.Top;

            valuesView.Top = signalImageView.Bottom + VerticalSpace;

            // With the info button, the bottom row splits at the centre: the info button's right
            // edge is SideMargin left of centre and the disconnect button's left edge is
            // SideMargin right of it.
            if (ShouldShowInfoButton())
            {
                showInfoButton.Top = DisconnectButton.Top;
                showInfoButton.Right = Width * 0.5f- SideMargin;
                
                DisconnectButton.Left = Width * 0.5f + SideMargin;
            }
            
            DisconnectButton.Bottom = Height - BottomMargin;
        }

        protected override void ShowClassicTrainerViews(bool show)
        {
            base.ShowClassicTrainerViews(show);

            UpdateView();
        }

        protected override void ShowCrankLengthViews(bool show)
        {
            base.ShowCrankLengthViews(show);

            UpdateView();
        }

        protected override void ShowCalibrationViews(bool show)
        {
            base.ShowCalibrationViews(show);

            UpdateView();
        }

        private void UpdateView()
        {
            // Visibility calls that arrive before Initialize has created the button, or after
            // destruction, are ignored.
            if (showInfoButton == null || IsDestroyed())
                return;

            if (ShouldShowInfoButton())
            {
                showInfoButton.Active = true;
                // Needs a ScanDevicesScreenMobile among the parents; its setter moves the info
                // view into its dialog.
                GetComponentInParent<ScanDevicesScreenMobile>().InfoView = InfoView;
            }
            else
            {
                showInfoButton.Hidden = true;
                // Takes the info view back so that it is laid out inside this panel.
                InfoView.transform.SetParent(transform);
            }

            NeedsLayoutChildren = true;
        }

        private bool ShouldShowInfoButton()
        {
            // Info is offered only when at least one of the extra sections is showing.
            return ShowCrank || ShowCalibration || ShowTrainer;
        }
    }
}
