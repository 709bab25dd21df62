/*
 * Route-based training that keeps ghost and test riders in their own id-keyed dictionaries as well
 * as in the base training's rider set. It advances them with the training clock on each update.
 * Adding a rider first gives it a fresh id, then registers it in both places; removing a rider
 * drops it from both. It also builds analytics data from the main rider, the route and the ghost
 * count.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Trajectories;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    public abstract class BaseRouteTraining<TMainRider> : BaseTraining<TMainRider, IRouteRider>, IAnalyticTraining
        where TMainRider : BaseRouteRider
    {
        public abstract AnalyticTrainingType GetAnalyticTrainingType();
        
        /// <summary>
        /// Ghost riders keyed by the id given on add, kept apart so UpdateRiders can advance them
        /// with the training time after the base update.
        /// </summary>
        private readonly Dictionary<int, GhostRider> ghostRiders = new Dictionary<int, GhostRider>();
        private readonly Dictionary<int, TestRider> testRiders = new Dictionary<int, TestRider>();

        protected BaseRouteTraining(TMainRider rider, Guid trainingSessionId) : base(rider, trainingSessionId)
        {
        }

        public Trajectory Route => MainRider.Route;

        public IReadOnlyDictionary<int, GhostRider> GhostRiders => ghostRiders;

        public virtual void AddGhostRider(GhostRider rider)
        {
            // The id must be set before Add because it is the dictionary key; Dictionary.Add
            // throws on a duplicate key.
            rider.Id = GenerateRiderId();
            ghostRiders.Add(rider.Id, rider);
            AddRider(rider);
        }

        public void RemoveGhostRider(int riderId)
        {
            // Dictionary.Remove returns false for an unknown id instead of throwing, so
            // RemoveRider is still called.
            ghostRiders.Remove(riderId);
            RemoveRider(riderId);
        }
        
        public virtual void AddTestRider(TestRider rider)
        {
            rider.Id = GenerateRiderId();
            testRiders.Add(rider.Id, rider);
            AddRider(rider);
        }

        public void RemoveTestRider(int riderId)
        {
            testRiders.Remove(riderId);
            RemoveRider(riderId);
        }

        protected override void UpdateRiders()
        {
            base.UpdateRiders();
            // Time is read once so every ghost and test rider is updated with the same offset.
            var currentTimeOffset = Time;
            foreach (var rider in ghostRiders.Values)
            {
                rider.Update(currentTimeOffset);
            }
            
            foreach (var rider in testRiders.Values)
            {
                rider.Update(currentTimeOffset);
            }
        }

        /// <summary>
        /// A null route or main rider gives 0 for length and distance instead of throwing.
        /// </summary>
        public virtual MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            return new MainTrainingActivityAnalyticsData()
            {
                AnalyticActivityId = SessionId,
                UserRider = MainRider,
                Time = Time,
                TotalPauseTime = TotalPauseTime,
                RouteLength = Route?.Length ?? 0,
                Distance = MainRider?.GetCurrentValue(SydenorAttribute.Distance) ?? 0,
                GhostRiderCount = GhostRiders?.Count ?? 0
            };        
        }
    }
}
