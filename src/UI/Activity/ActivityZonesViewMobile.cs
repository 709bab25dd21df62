/*
 * Zones card 140 high whose pages use the mobile chart, which places its title 10 from the top.
 */
#nullable enable

using PeldaRia.UI;
using Sydenor.UI.Activity.Zones;
using Sydenor.UI.Common;

namespace Sydenor.UI.Activity
{
    public class ActivityZonesViewMobile : ActivityZonesViewBase
    {
        protected override int ViewHeight => 140;

        protected override ZonesChartViewBase CreateZonesChartView() => UIRect.Create<ZonesChartViewMobile>();
    }
}
