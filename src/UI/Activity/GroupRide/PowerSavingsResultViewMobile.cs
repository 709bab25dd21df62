/*
 * Mobile variant of the power savings result panel. It is 140 high and uses smaller fonts: 19 for
 * the title and values, 12 for the captions. After the base layout it positions both value labels
 * and sets each caption's bottom to its value's top, so the caption sits directly above.
 */
namespace Sydenor.UI.Activity.GroupRide
{
    public class PowerSavingsResultViewMobile : PowerSavingsResultViewBase
    {
        protected override int ViewHeight => 140;

        protected override void Initialize()
        {
            base.Initialize();
            
            titleLabel.FontSize = 19f;
            averagePowerValueLabel.FontSize = 19f;
            powerSavingsValueLabel.FontSize = 19f;
            averagePowerLabel.FontSize = 12f;
            powerSavingsLabel.FontSize = 12f;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            averagePowerValueLabel.Layout(0, 1, 0, 1, 15, 0, 0, 10);
            averagePowerLabel.Bottom = averagePowerValueLabel.Top;

            powerSavingsValueLabel.Layout(1, 1, 1, 1, 0, 0, 15, 10);
            powerSavingsLabel.Bottom = powerSavingsValueLabel.Top;
        }
    }
}
