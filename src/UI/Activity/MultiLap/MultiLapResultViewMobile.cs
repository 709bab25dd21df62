/*
 * Compact multi-lap card: it is 140 tall and uses smaller fonts. After the base layout, it moves
 * each value to 10 from the bottom and stacks its caption directly on top of it.
 */
using UnityEngine;

namespace Sydenor.UI.Activity.MultiLap
{
    public class MultiLapResultViewMobile : MultiLapResultViewBase
    {
        protected override int ViewHeight => 140;

        protected override void Initialize()
        {
            base.Initialize();
            
            titleLabel.FontSize = 19;

            bestLapValue.FontSize = 19;
            averageLapValue.FontSize = 19;
            
            bestLapLabel.FontSize = 12;
            averageLapLabel.FontSize = 12;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            bestLapValue.Layout(0, 1, 0, 1, 15, 0, 0, 10);
            // The caption follows the value's new position, so it always touches it regardless of
            // font sizes.
            bestLapLabel.Bottom = bestLapValue.Top;
            
            averageLapValue.Layout(1, 1, 1, 1, 0, 0, 15, 10);
            averageLapLabel.Bottom = averageLapValue.Top;
        }
    }
}
