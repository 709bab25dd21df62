/*
 * Runs a ride along a route for a main rider and keeps extra riders of three kinds, virtual,
 * network and Strava, each in its own dictionary keyed by rider id while also registering them
 * with the base class through AddRider and RemoveRider. Lap count is held here and pushed to
 * riders as they join or when SetMultiLap is called. Each update lets the base class move its
 * riders first, then advances the extra riders with one shared time value. It also turns the route
 * slope under the main rider into a trainer resistance target and adds route data to the saved
 * activity and the analytics record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Device;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Training.LiveSegment;
using PeldaRia.Extensions;
using UnityEngine;

namespace Sydenor.Backend.Training
{
    public class RouteTraining : BaseRouteTraining<RouteRider>
    {
        public bool IsRaceOrTimeTrialMode => ActivityTrainingTypeUtils.IsRaceOrTimeTrialMode(_activityTrainingType);

        public int RouteId => _routeData.Id;
        /// <summary>
        /// Forwards to the main rider, so the value lives there and not in this class.
        /// </summary>
        public double RealityLevel
        {
            get => MainRider.RealityLevel;
            set => MainRider.RealityLevel = value;
        }

        public IReadOnlyDictionary<int, NetRider> NetRiders => _netRiders;
        public IReadOnlyDictionary<int, VirtualRider> VirtualRiders => _virtualRiders;

        public bool DistanceChanged { get; set; }

        public IReadOnlyDictionary<int, StravaRider> StravaRiders => _stravaRiders;

        public IList<LiveSegmentPass> LiveSegmentPasses { get; set; }

        /// <summary>
        /// Fixed slope sent to the trainer while the session is not running, with drafting and
        /// force reduction switched off.
        /// </summary>
        private const double PauseTargetSlope = 0.005;

        /// <summary>
        /// Starts at 1; riders added later get lap settings only while it is above 1.
        /// </summary>
        private int _lapCount;

        private readonly Dictionary<int, VirtualRider> _virtualRiders = new Dictionary<int, VirtualRider>();

        private readonly Dictionary<int, NetRider> _netRiders = new Dictionary<int, NetRider>();
        /// <summary>
        /// Second index over the same network riders, keyed by user id, so one user never gets two
        /// riders.
        /// </summary>
        private readonly Dictionary<int, NetRider> _netRiderByUserId = new Dictionary<int, NetRider>();

        private readonly Dictionary<int, StravaRider> _stravaRiders = new Dictionary<int, StravaRider>();

        private readonly RouteDetailData _routeData;
        private readonly ActivityTrainingType _activityTrainingType;

        private readonly Dictionary<double, double> _splitResults = new Dictionary<double, double>();

        public RouteTraining(RouteRider rider, Guid trainingSessionId, RouteDetailData route, ActivityTrainingType activityType) : base(rider, trainingSessionId)
        {
            _routeData = route;
            _activityTrainingType = activityType;
            _lapCount = 1;
        }

        /// <summary>
        /// A second result for the same split distance replaces the earlier time.
        /// </summary>
        public void SetSplitResult(double splitDistance, double time)
        {
            _splitResults[splitDistance] = time;
        }

        /// <summary>
        /// Covers riders already present; the Add methods apply the same lap count to riders that
        /// join afterwards.
        /// </summary>
        protected void SetMultiLap(int lapCount)
        {
            _lapCount = lapCount;
            foreach (var rider in AllRiders)
            {
                rider.SetMultiLap(lapCount, _routeData.RouteInfo.LapLength);
            }
        }

        public void AddVirtualRider(VirtualRider rider)
        {
            // The id is assigned before the dictionary insert because the dictionary is keyed by
            // it.
            rider.Id = GenerateRiderId();

            if (_lapCount > 1)
            {
                rider.SetMultiLap(_lapCount, _routeData.RouteInfo.LapLength);
            }

            _virtualRiders.Add(rider.Id, rider);
            AddRider(rider);
        }


        public override void AddGhostRider(GhostRider rider)
        {
            if (_lapCount > 1)
            {
                rider.SetMultiLap(_lapCount, _routeData.RouteInfo.LapLength);
            }
            
            base.AddGhostRider(rider);
        }
        
        public override void AddTestRider(TestRider rider)
        {
            if (_lapCount > 1)
            {
                rider.SetMultiLap(_lapCount, _routeData.RouteInfo.LapLength);
            }
            
            base.AddTestRider(rider);
        }
        
        public void AddNetRider(NetRider rider)
        {
            // A duplicate user is ignored silently and its rider gets no id and is never updated.
            if (_netRiderByUserId.ContainsKey(rider.UserId))
            {
                return;
            }

            rider.Id = GenerateRiderId();

            if (_lapCount > 1)
            {
                rider.SetMultiLap(_lapCount, _routeData.RouteInfo.LapLength);
            }

            _netRiders.Add(rider.Id, rider);
            _netRiderByUserId.Add(rider.UserId, rider);
            AddRider(rider);
        }

        /// <summary>
        /// Both maps and the base list are cleared; Dictionary.Remove on an absent key just returns
        /// false.
        /// </summary>
        public void RemoveNetRider(NetRider rider)
        {
            _netRiders.Remove(rider.Id);
            _netRiderByUserId.Remove(rider.UserId);
            RemoveRider(rider.Id);
        }

        protected NetRider GetNetRiderByUserId(int userid)
        {
            return _netRiderByUserId.GetValueOrDefault(userid);
        }

        public virtual void AddStravaRider(StravaRider rider)
        {
            rider.Id = GenerateRiderId();

            if (_lapCount > 1)
            {
                rider.SetMultiLap(_lapCount, _routeData.RouteInfo.LapLength);
            }

            _stravaRiders.Add(rider.Id, rider);
            AddRider(rider);
        }

        public void RemoveStravaRider(int riderId)
        {
            _stravaRiders.Remove(riderId);
            RemoveRider(riderId);
        }

        protected override ActivityDataBuilder SetUpActivityDataBuilder()
        {
            ActivityDataBuilder builder = base.SetUpActivityDataBuilder();

            // The base may return null, and then no route data is added.
            if (builder == null)
            {
                return null;
            }

            builder.SetRouteId(RouteId)
                .SetActivityPhase(ActivityPhase.Normal)
                .SetActivityType(_activityTrainingType)
                .SetTitle(_routeData.RouteInfo.Name)
                .SetElevationGain(MainRider.Climb)
                .SetRealityLevelModified(MainRider.RealityLevelModified)
                .SetRouteDistanceModified(MainRider.RouteDistanceModified)
                .SetDrafting(!ActivityTrainingTypeUtils.IsRaceMode(_activityTrainingType))
                .SetRaceTime(MovingTime)
                .SetEstimatedTime(_routeData.RouteInfo.EstimatedTime)
                .SetRouteCompletionPercentage(MainRider.ActivityDistance / _routeData.RouteInfo.Length)
                .SetInvalidLiveSegmentPasses(LiveSegmentPasses);

            return builder;
        }

        protected override void UpdateRiders()
        {
            base.UpdateRiders();

            // Read once so all riders in this update are moved to the same time.
            double time = Time;
            foreach (VirtualRider rider in _virtualRiders.Values)
            {
                rider.Update(time);
            }
            foreach (NetRider rider in _netRiders.Values)
            {
                // Network riders get their expected data rate from the main rider before moving.
                rider.UpdateExpectedDataRate(MainRider);
                rider.Update(time);
            }
            foreach (StravaRider rider in _stravaRiders.Values)
            {
                rider.Update(time);
            }
        }

        protected override bool UpdateResistanceCycling(ResistanceController controller)
        {
            double slope = Route.GetSlope(MainRider.RouteDistance);
            // Only climbs are scaled: slope 0.06 at reality level 0.5 becomes 0.03, while a
            // descent of -0.04 stays -0.04.
            if (slope > 0)
            {
                slope *= RealityLevel;
            }

            // The route slope computed above is not used while paused.
            if (!IsRunning)
            {
                return controller.SetTargetSlope(MainRider.PhysicalModel, PauseTargetSlope, 0d, 1d, true);
            }

            var draftSlopeFactor = MainRider.DraftingController.FactorForResistanceControl;
            // Without a ride reality object the force coefficient is 1.
            var forceReductionCoeff = MainRider.RideReality?.ForceReductionCoefficient ?? 1d;

            return controller.SetTargetSlope(MainRider.PhysicalModel, slope, draftSlopeFactor, forceReductionCoeff, true);
        }

        public override MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            var result = base.GetAnalyticsData();
            result.RouteId = RouteId;
            result.TrainingType = GetAnalyticTrainingType();
            // Counts only virtual riders of the AnotherPerson type; personal best riders are
            // reported by the flag below.
            result.VirtualRiderCount = VirtualRiders?.Count(vp => vp.Value.RiderType == VirtualRiderType.AnotherPerson) ?? 0;
            result.RealityLevel = RealityLevel;
            result.PersonalBestEnabled = VirtualRiders?.Values.Any(r => r.RiderType == VirtualRiderType.MyPersonalBest) ?? false;

            return result;
        }

        public override AnalyticTrainingType GetAnalyticTrainingType()
        {
            return _activityTrainingType.ToAnalyticTrainingType();
        }
    }
}
