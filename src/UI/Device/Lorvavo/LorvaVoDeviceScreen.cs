/*
 * Builds the Lorvavo device screen: a title bar with a close button, and a single selected-device
 * panel centred on screen and set to controllable cycling devices. Awake attaches the screen
 * controller so that Initialize can wire the panel's debug action to its NavigateToDebugScreen.
 */
using Sydenor.Backend.Device;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.Lorvavo
{
    public class LorvaVoDeviceScreen : BaseScreen
    {
        protected DevicesTitleView TitleView;
        protected SelectedDeviceViewBase SelectedDeviceView;
        
        private LorvaVoDeviceScreenController Controller { get; set; }
        
        protected override void Awake()
        {
            base.Awake();
            
            // Initialize reads Controller when wiring the debug action, so the component has to be
            // attached first.
            this.Controller = this.AddComponent<LorvaVoDeviceScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            CreateBackgroundImage();

            CloseOnEscape = true;

            TitleView = UIRect.Create<DevicesTitleView>(transform, "TitleView");
            TitleView.CloseButtonAction = Close;

            SelectedDeviceView = UIRect.Create<SelectedDeviceViewLorvavo>(transform);
            SelectedDeviceView.name = "SelectedDeviceView";
            SelectedDeviceView.Controller.SetSourceType(DeviceSourceType.CyclingControllable);
            SelectedDeviceView.Controller.ShowDebugScreenAction = Controller.NavigateToDebugScreen;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            TitleView.Width = Width;

            // The panel has a fixed size of 640 by 323 and is centred on both axes whatever the
            // screen size.
            SelectedDeviceView.Size = new Vector2(640, 323);
            SelectedDeviceView.CenterX = Width * 0.5f;
            SelectedDeviceView.CenterY = Height * 0.5f;
        }
    }
}
