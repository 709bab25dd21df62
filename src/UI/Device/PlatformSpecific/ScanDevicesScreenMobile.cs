/*
 * Mobile device scan screen. It shrinks the device list and the selected-device panel to leave an
 * 80-unit strip at the bottom for the continue, help and chat buttons, 20 above the bottom edge.
 * CreateSelectedDeviceView builds both the mobile device view, wired to ShowInfoDialog, and a
 * hidden hardware info dialog. InfoView can therefore be assigned only after that call; assigning
 * it moves the view into the dialog.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class ScanDevicesScreenMobile : ScanDevicesScreenBase
    {
        private const int BottomInset = 80;
        
        private HWInfoDialog infoDialog;
        private HWInfoView infoView;

        protected override void Initialize()
        {
            base.Initialize();
        
            CreateSupportButtons();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Both panels share the height left after the title and the bottom strip.
            ScannedDevicesListView.Height = Height - TitleView.Height - BottomInset;
            SelectedDeviceView.Height = Height - TitleView.Height - BottomInset;
            
            continueButton.Bottom = Bottom - 20;

            helpButton.Left = 52;
            helpButton.Bottom = Bottom - 20;
            
            chatButton.Left = helpButton.Right + 16;
            chatButton.Bottom = Bottom - 20;
        }

        public HWInfoView InfoView
        {
            get { return infoView; }
            set
            {
                infoView = value;
                // Forwards to the dialog, which reparents the view into its container.
                infoDialog.InfoView = infoView;
            }
        }
        
        public override SelectedDeviceViewBase CreateSelectedDeviceView()
        {
            var deviceView = UIRect.Create<SelectedDeviceViewMobile>(transform);
            deviceView.ShowInfoAction = ShowInfoDialog;

            // The dialog is created here, alongside the device view, and stays hidden until
            // ShowInfoDialog.
            infoDialog = UIRect.Create<HWInfoDialog>(transform);
            infoDialog.Hidden = true;
            
            return deviceView;
        }
        
        public void ShowInfoDialog(HWInfoView infoView)
        {
            // Makes the dialog active; it shows whichever view InfoView last assigned.
            infoDialog.Active = true; 
        }
    }
}
