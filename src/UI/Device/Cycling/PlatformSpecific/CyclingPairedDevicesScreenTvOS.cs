/*
 * tvOS variant of the paired-devices screen. It reuses the desktop source views but creates no
 * support buttons, so helpButton and chatButton stay null and navigation uses its fallback links.
 * A text label pointing to the help page stands in for them.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.Device.Cycling.PlatformSpecific
{
	public class CyclingPairedDevicesScreenTvOS : CyclingPairedDevicesScreenBase
	{
		protected UILabel needHelpLabel;
		protected override DeviceSourceViewBase CreateDeviceSourceView()
		{
			return UIRect.Create<DeviceSourceViewDesktop>(transform);
		}

		protected override void Initialize()
		{
			base.Initialize();

			// Text is set before TrimSize so that the label is sized to the full message.
			needHelpLabel = LabelFactory.Create(transform, 16);
			needHelpLabel.name = "needHelpLabel";
			needHelpLabel.Text = I18n.Settings.Get("needHelpGoTo ") + " https://help.example/get-started";
			needHelpLabel.Color = UnityEngine.Color.white;
			needHelpLabel.TrimSize();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			needHelpLabel.Left = 40;
			// Placed on the same row as the save button, 19 below the last right panel.
			needHelpLabel.Top = controllableSourceView.Bottom + 19;
		}
	}
}
