/*
 * Desktop layout of the paired-devices screen: it uses desktop source views and adds help and chat
 * buttons on the bottom row, left of the save button.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.Cycling.PlatformSpecific
{
	public class CyclingPairedDevicesScreenDesktop : CyclingPairedDevicesScreenBase
	{
		protected override DeviceSourceViewBase CreateDeviceSourceView()
		{
			return UIRect.Create<DeviceSourceViewDesktop>(transform);
		}

		protected override void Initialize()
		{
			base.Initialize();
			CreateSupportButtons();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Both buttons sit 19 below the last right panel, the same row as the save button;
			// chat sits 16 right of help.
			helpButton.Left = 52;
			helpButton.Top = controllableSourceView.Bottom + 19;
			chatButton.Left = helpButton.Right + 16;
			chatButton.Top = controllableSourceView.Bottom + 19;
		}
	}
}
