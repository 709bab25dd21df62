/*
 * Mobile layout of the paired-devices screen: it uses mobile source views and the same help and
 * chat buttons as desktop, in the same positions.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.Cycling.PlatformSpecific
{
	public class CyclingPairedDevicesScreenMobile : CyclingPairedDevicesScreenBase
	{
		protected override DeviceSourceViewBase CreateDeviceSourceView()
		{
			return UIRect.Create<DeviceSourceViewMobile>(transform);
		}

		protected override void Initialize()
		{
			base.Initialize();
			CreateSupportButtons();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// The help button starts 52 from the left, and the chat button follows it with a 16
			// gap.
			helpButton.Left = 52;
			helpButton.Top = controllableSourceView.Bottom + 19;
			chatButton.Left = helpButton.Right + 16;
			chatButton.Top = controllableSourceView.Bottom + 19;
		}
	}
}
