/*
 * Altitude chart control: loads route detail data in a unit system with omni and time-trial flags
 * defaulting to false, toggles visibility, and reports rider pin clicks as an int.
 */
using System;
using Sydenor.Backend.Route.Detail;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Common.AltitudeChart
{
    public interface IAltitudeChartController
    {
        UnitSystem UnitSystem { get; set; }
        bool SpectatorMode { get; set; }
        void SetData(RouteDetailData data, UnitSystem unitSystem, bool omniMode = false, bool timeTrial = false);
        void SetVisibility(bool visible);
        Action<int> RiderPinClickedAction { get; set; }
    }
}
