/*
 * Keeps a set of simulated companion riders in step with a main rider. Each Update first grows or
 * shrinks the list to match GhostRidersCount, then adjusts every ghost's power or speed so it
 * stays near the main rider. New ghosts spawn close to the main rider's distance with speed and
 * power jittered by up to 10%. Subclasses supply MainRider and the AddGhostRider/RemoveGhostRider
 * hooks that attach and detach each ghost. The base calls AddGhostRider before adding to its own
 * list and RemoveGhostRider after removing from it.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Maths;
using Sydenor.Backend;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using UnityEngine;
using Math = System.Math;

namespace Sydenor.UI.Training.GhostRiders
{
    public abstract class BaseGhostRidersController
    {
        protected readonly ITraining training;
        protected readonly bool allowsGhostRiders;
        protected readonly IAssetInstanceManager assetInstanceManager;

        public BaseGhostRidersController(ITraining training, bool allowsGhostRiders)
        {
            this.training = training;
            this.allowsGhostRiders = allowsGhostRiders;
            // Resolved from the IoC container at construction, so the manager must be registered
            // before any controller is built.
            assetInstanceManager = Caliburn.Micro.IoC.Get<IAssetInstanceManager>();
        }
        
        /// <summary>
        /// Requested number of ghosts. It is applied on the next Update, and ignored entirely when
        /// ghost riders are not allowed.
        /// </summary>
        public int GhostRidersCount { get; set; }
        
        /// <summary>
        /// Owned by this class; its order matters because shrinking always removes from the end.
        /// </summary>
        private readonly List<GhostRider> ghostRiders = new List<GhostRider>();

        /// <summary>
        /// The count is updated first so that ghosts created in this call are tuned in the same
        /// frame.
        /// </summary>
        public virtual void Update()
        {
            UpdateGhostRidersCount();
            UpdateGhostRiders(ghostRiders);
        }

        protected abstract BaseRouteRider MainRider { get; }
        
        protected virtual void UpdateGhostRidersCount()
        {
            if (!allowsGhostRiders)
            {
                return;
            }
            
            int riderCount = ghostRiders.Count;
            int newGhostRidersCount = GhostRidersCount;
            if (newGhostRidersCount > riderCount)
            {
                // The factory gets the current and requested counts, so it can build only the
                // extra riders from the main rider's FTP, weight and route.
                List<GhostRider> newGhostRiders = GhostRidersFactory.CreateRiders(MainRider.Ftp, MainRider.Weight, MainRider.Route, riderCount, newGhostRidersCount, assetInstanceManager);
            
                var distance = MainRider.RouteDistance;
                var speed = MainRider.Speed;
                var power = MainRider.GetCurrentValue(SydenorAttribute.Power);
                // A NaN power reading is treated as zero so that the jittered ghost power stays a
                // number.
                if (double.IsNaN(power))
                {
                    power = 0;
                }
                
                foreach (GhostRider ghostRider in newGhostRiders)
                {
                    AddGhostRider(ghostRider);
                    ghostRiders.Add(ghostRider);
                
                    // Once riding, ghosts start 5 to 14 m ahead, since the integer Random.Range
                    // excludes its maximum, capped at the route length. For example, at 1000 m on
                    // a 1005 m route a roll of 12 gives min(1012, 1005) = 1005. At the start they
                    // line up with the main rider.
                    if (distance > 0)
                    {
                        ghostRider.RouteDistance = Math.Min(distance + UnityEngine.Random.Range(5, 15), ghostRider.Route.Length);
                    }
                    else
                    {
                        ghostRider.RouteDistance = distance;
                    }
                    ghostRider.Speed = UnityEngine.Random.Range(0.9f, 1.1f) * speed;
                    ghostRider.Power = UnityEngine.Random.Range(0.9f, 1.1f) * power;
                }
            }
            else if (newGhostRidersCount < riderCount)
            {
                // Removes from the end, newest first. For example, going from 5 to 2 riders
                // removes indices 4, 3 and 2.
                for (int i = riderCount; i > newGhostRidersCount; i--)
                {
                    GhostRider rider = ghostRiders[i - 1];
                    ghostRiders.Remove(rider);
                    RemoveGhostRider(rider.Id);
                }
            }
        }
        
        protected virtual void UpdateGhostRiders(List<GhostRider> ridersToUpdate)
        {
            if (ridersToUpdate == null || ridersToUpdate.Count == 0)
            {
                return;
            }
            
            var mainPower = MainRider.GetCurrentValue(SydenorAttribute.Power);
            if (double.IsNaN(mainPower))
            {
                mainPower = 0;
            }
            
            foreach (GhostRider rider in ridersToUpdate)
            {
                // Reality level, drafting factor and force reduction are copied only from a
                // RouteRider; when a part is missing they fall back to 0 drafting and a
                // coefficient of 1.
                if (MainRider is RouteRider mainRouteRider)
                {
                    rider.RealityLevel = mainRouteRider.RealityLevel;
                    rider.DraftingParameter = mainRouteRider.DraftingController?.Factor ?? 0;
                    rider.ForceReductionCoefficient = mainRouteRider.RideReality?.ForceReductionCoefficient ?? 1;
                }
                
                // A ghost with zero power shows zero cadence, so it does not appear to pedal while
                // coasting.
                if (rider.Power == 0)
                {
                    rider.Cadence = 0;
                }
                else
                {
                    rider.Cadence = rider.DefaultCadence;
                }
                
                // Positive means the ghost is behind the main rider; negative means it is ahead.
                var distanceDiff = MainRider.RouteDistance - rider.RouteDistance;
                if (Math.Abs(distanceDiff) > 200) // more than 200 meters
                {
                    // A ghost more than 200 m off in either direction is moved 15 to 24 m behind
                    // the main rider, never below 0, and given 10 to 20% more speed to catch up.
                    rider.RouteDistance = Math.Max(0, MainRider.RouteDistance - UnityEngine.Random.Range(15, 25));
                    rider.Speed = UnityEngine.Random.Range(1.1f, 1.2f) * MainRider.Speed;
                }
                else if (distanceDiff < -10)
                { 
                    // Ghost more than 10 m ahead: its power drops to 0.8 to 0.9 of the main
                    // rider's, lower the further ahead it is. For example, a gap of -30 m falls
                    // midway and gives 0.85.
                    double factor = VTMath.Lerp(-50, 0.8, -10, 0.9, distanceDiff);
                    factor = VTMath.Clamp(factor, 0.8, 0.9);
                    rider.Power = mainPower * factor;
                    // When the main rider produces no power, scaling power leaves it at 0, so a
                    // faster ghost is slowed directly to 0.85 to 0.95 of the main speed.
                    if (rider.Power == 0 && rider.Speed > MainRider.Speed)
                    {
                        factor = VTMath.Lerp(-50, 0.85, -10, 0.95, distanceDiff);
                        factor = VTMath.Clamp(factor, 0.85, 0.95);
                        rider.Speed = MainRider.Speed * factor;
                    }
                }
                else if (distanceDiff > 10)
                {
                    // Ghost more than 10 m behind: power rises to 1.1 to 1.2 of the main rider's,
                    // reaching 1.2 at 50 m or more behind.
                    double factor = VTMath.Lerp(10, 1.1, 50, 1.2, distanceDiff);
                    factor = VTMath.Clamp(factor, 1.1, 1.2);
                    rider.Power = mainPower * factor;
                    if (rider.Power == 0 && rider.Speed < MainRider.Speed)
                    {
                        factor = VTMath.Lerp(10, 1.05, 50, 1.15, distanceDiff);
                        factor = VTMath.Clamp(factor, 1.05, 1.15);
                        rider.Speed = MainRider.Speed * factor;
                    }
                }
                else if (rider.Power == 0 && mainPower > 0)
                {
                    // Within 10 m, a stopped ghost restarts at ±10% of the main power, using at
                    // least 100 as the base. For example, a main power of 60 gives 90 to 110.
                    var factor = UnityEngine.Random.Range(0.9f, 1.1f);
                    rider.Power = factor * Math.Max(mainPower, 100);
                }
            }
        }

        protected abstract void AddGhostRider(GhostRider rider);
        protected abstract void RemoveGhostRider(int riderId);
    }
}
