/*
 * Altitude chart controller for a route's detail view. SetData stores the route geometry and hands
 * the route to the view. Unless omni mode is on, it also marks where the slope changes, and it
 * then resets the chart to distance 0. UpdateChart later moves the chart along with a followed
 * rider's route distance and tints that rider's pin in spectator mode.
 */
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;
using PeldaRia.Utils.Units;
using System;
using System.Collections.Generic;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class DetailAltitudeChartController : AltitudeChartController
    {
        private List<RouteGeometryPointData> geometry;
        private DetailAltitudeChartView view => altitudeChartView as DetailAltitudeChartView;

        public override void SetData(RouteDetailData data, UnitSystem unitSystem, bool omniMode, bool timeTrial = false)
        {
            UnitSystem = unitSystem;
            geometry = data.Geometry;
            view.SetRoute(data, false);

            // Slope change markers are neither computed nor passed to the view in omni mode.
            if (!omniMode)
            {
                view.SetSlopeChanges(CalculateSlopeChanges());
            }

            view.UpdateChart(0);
        }

        public void UpdateChart(IRouteRider followedRider)
        {
            if (!view.Active)
            {
                return;
            }

            // Without a rider nothing moves, and the chart keeps its last position.
            if (followedRider == null)
            {
                return;
            }

            view.UpdateChart(followedRider.RouteDistance);
            if (SpectatorMode)
            {
                view.SetFollowedRiderColor(followedRider.UserColor);
            }
        }

        public void HideFollowedRiderPin()
        {
            view.MainRiderPin.Active = false;
        }

        /// <summary>
        /// Walks the segments from index 1 and records each one whose slope differs by at least
        /// 0.001 (0.1 after scaling by 100) from the last recorded slope, not from the previous
        /// segment. For example, a start slope of 0.020 followed by 0.0205 and then 0.0212 records
        /// only the second: 0.0005×100 = 0.05 falls short, while 0.0012×100 = 0.12 passes.
        /// </summary>
        private List<int> CalculateSlopeChanges()
        {
            var result = new List<int>();
            double current = RouteUtils.GetSlopeAtSegment(geometry, 0);
            for (int i = 1; i < geometry.Count - 1; i++)
            {
                double slope = RouteUtils.GetSlopeAtSegment(geometry, i);
                if (Math.Abs(current - slope) * 100 >= 0.1)
                {
                    result.Add(i);
                    current = slope;
                }
            }

            return result;
        }
    }
}
