/*
 * Drives the training altitude chart view from rider data. UpdateChart does nothing while the view
 * is inactive. Otherwise it refreshes the followed rider pin, then shows or clears the group
 * leader pin, then updates all pins from the resolver's sorted cluster. SetUpdateResolver must be
 * called before UpdateChart. The class also passes live segment ranges and unit changes to the
 * view, and holds the drag flag and position callback used with MainRiderPositionDragger.
 */
using System;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class TrainingAltitudeChartController : AltitudeChartController
    {
        public bool AllowPinClick { get; set; }
        /// <summary>
        /// Dragging is allowed unless a caller turns it off; pin clicks start disabled.
        /// </summary>
        public bool AllowPinDrag { get; set; } = true;
        /// <summary>
        /// −1 until the first UpdateChart call stores a real id.
        /// </summary>
        private int followedRiderId = -1;
        private int groupLeaderUserId = -1;

        private RidersUpdateResolver updateResolver;
        public double RouteLength { get; set; }
        public Action<double> MainRiderPositionChangedAction { get; set; }

        /// <summary>
        /// altitudeChartView is set in Awake from this object's TrainingAltitudeChartView; a null View
        /// would throw in the update methods.
        /// </summary>
        private TrainingAltitudeChartView View => altitudeChartView as TrainingAltitudeChartView;
        public bool MainRiderDragging => View.MainRiderDragging;

        protected override void Awake()
        {
            base.Awake();

            // Sets altitudeChartView from this GameObject; the View property then casts it, and
            // would yield null if the component were missing.
            altitudeChartView = GetComponent<TrainingAltitudeChartView>();
        }

        public void SetUpdateResolver(RidersUpdateResolver updateResolver)
        {
            this.updateResolver = updateResolver;
        }

        public void UpdateChart(int followedRiderId, int groupLeaderUserId)
        {
            if (!View.Active)
            {
                return;
            }

            // Order matters: the followed and leader pins are set before the full pin update from
            // the cluster.
            UpdateFollowedRider(followedRiderId);
            UpdateGroupRideLeader(groupLeaderUserId);
            View.UpdatePins(updateResolver.SortedCluster);
        }

        private void UpdateFollowedRider(int riderId)
        {
            var userRider = updateResolver.GetRider(riderId);

            if (riderId != followedRiderId)
            {
                followedRiderId = riderId;
            }
            
            View.UpdateFollowedRiderPin(userRider);
        }

        private void UpdateGroupRideLeader(int userId)
        {
            var groupRider = updateResolver.GetRiderWithUserId(userId);

            groupLeaderUserId = userId;
            
            // When the leader id does not resolve to a rider here, the leader pin is cleared
            // instead of left stale.
            if (groupRider != null)
            {
                View.UpdateGroupLeaderPin(groupRider);
            }
            else
            {
                View.CleanGroupLeader();
            }
        }
        
        public void SetStravaLiveSegments(System.Collections.Generic.IEnumerable<TrainingLiveSegment> segments)
        {
            foreach (var segment in segments)
            {
                // Creates one view entry per segment from its start distance, length and name; it
                // does not remove earlier ones.
                View.CreateStravaLiveSegments(segment.StartDistance, segment.Length, segment.Data.Name);
            }
        }
        
        protected override void UpdateUnitSystem(PeldaRia.Utils.Units.UnitSystem unitSystem)
        {

            base.UpdateUnitSystem(unitSystem);
            // The view re-renders its unit-dependent parts after the base has handled the new unit
            // system.
            View.UpdateUnits();
        }
    }
}
