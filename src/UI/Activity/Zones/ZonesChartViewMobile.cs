/*
 * Mobile chart: after the base layout, it centres the title 10 below the top.
 */
#nullable enable

using Sydenor.UI.Common;

namespace Sydenor.UI.Activity.Zones
{
    public class ZonesChartViewMobile : ZonesChartViewBase
    {
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            title.Layout(0.5f, 0, 0.5f, 0, anchorY: 10);
        }
    }
}
