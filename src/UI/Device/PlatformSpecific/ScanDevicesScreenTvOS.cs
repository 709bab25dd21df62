/*
 * tvOS device scan screen. It has no help or chat buttons; instead a white support label, built
 * from localised text and a fixed web address, sits at the left and is centred vertically on the
 * continue button.
 */
using Sydenor.UI.Factories;
using PeldaRia;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class ScanDevicesScreenTvOS : ScanDevicesScreenBase
    {
        private UILabel supportLabel;

        public override SelectedDeviceViewBase CreateSelectedDeviceView()
        {
            return UIRect.Create<SelectedDeviceViewDesktop>(transform);
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            supportLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            supportLabel.name = "supportLabel";
            supportLabel.Text = I18n.Settings.Get("needHelpGoTo ") + " https://bit.ly/KBGetStarted";
            supportLabel.Color = Colors.White;
            // Sized once to its text here; layout only moves it.
            supportLabel.TrimSize();
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            supportLabel.Left = 54;
            supportLabel.CenterY = continueButton.CenterY;
        }
    }
}
