/*
 * Info dialog that supplies, through the InfoDialog text overrides, the fixed title and
 * description telling the user Bluetooth must be enabled.
 */
using Caliburn.Micro;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dialog;

namespace Sydenor.UI.Device
{
    public class BluetoothInfoDialog : InfoDialog
    {
        protected override string GetTitleText()
        {
            return "Bluetooth";
        }

        protected override string GetDescriptionText()
        {
            return "Your Bluetooth has to be enabled. Bluetooth 4.0 (and newer) or Bluetooth Smart is supported.";
        }
    }
}
