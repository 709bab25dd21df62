/*
 * Zones card 186 high whose pages use the desktop chart, which places its title 27 from the top.
 */
using UnityEngine;
using PeldaRia.UI;
using Sydenor.UI.Activity.Zones;
using Sydenor.UI.Common;

#nullable enable

namespace Sydenor.UI.Activity
{
    public class ActivityZonesViewDesktop : ActivityZonesViewBase
    {
        protected override int ViewHeight => 186;

        protected override ZonesChartViewBase CreateZonesChartView() => UIRect.Create<ZonesChartViewDesktop>();
    }
}
