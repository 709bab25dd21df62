/*
 * Desktop device scan screen: adds the help and chat support buttons side by side, 32 below the
 * scanned device list, and uses the desktop selected-device view.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class ScanDevicesScreenDesktop : ScanDevicesScreenBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            
            CreateSupportButtons();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            helpButton.Left = 52;
            helpButton.Top = ScannedDevicesListView.Bottom + 32;

            // Chat follows help with a 16-unit gap.
            chatButton.Left = helpButton.Right + 16;
            chatButton.Top = ScannedDevicesListView.Bottom + 32;
        }
    
        public override SelectedDeviceViewBase CreateSelectedDeviceView()
        {
            return UIRect.Create<SelectedDeviceViewDesktop>(transform);
        }
    }
}
