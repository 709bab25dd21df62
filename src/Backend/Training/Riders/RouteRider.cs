/*
 * Moves a route-following rider each update: speed comes from the physical model using power,
 * slope, drafting and reality settings, then distance, climb and maximum slope are updated. After
 * each distance update, the position is compared with where the previous update ended. A backwards
 * move, or a forward move beyond 22 distance units per second of training time, counts as a jump:
 * speed is capped at 3 and RouteDistanceModifiedAction is raised. A reality level change sets a
 * flag and raises its own event. Latitude, longitude and altitude are read from the route at the
 * current distance, and the accumulated Climb feeds the elevation achievement update.
 */
using System;
using System.Collections.Generic;
using Mapbox.Utils;
using NLog;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Training.Drafting;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Logging;
using PeldaRia.Trajectories;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public sealed class RouteRider : BaseRouteRider
    {
        /// <summary>
        /// NaN until the first update. After that it holds the highest raw route slope seen,
        /// recorded before any reality level scaling.
        /// </summary>
        public double MaxSlope { get; private set; } = double.NaN;

        public RouteRider(BaseRouteRiderSettings settings) : base(settings)
        {
            // Drafting is built from this rider's id and physical model. Speed calculation reads
            // its Factor each update.
            DraftingController = new DraftingController(riderId, PhysicalModel);
            InitializeSamplesBuffers();
        }
        
        private string nameShort;
        /// <summary>
        /// The formatted real name is built once and cached, so it keeps its first text even if the
        /// name fields change later.
        /// </summary>
        public override string NameShort => UseRealName ? (nameShort ??= RiderNameFormatter.FormatName(RiderDisplayStyle.NameShort, Username, Firstname, Lastname)) : base.NameShort;
        
        private string nameLong;
        public override string NameLong => UseRealName ? (nameLong ??= RiderNameFormatter.FormatName(RiderDisplayStyle.NameLong, Username, Firstname, Lastname)) : base.NameLong;
        
        public bool UseRealName { get; set; }

        private double realityLevel = 1.0;
        
        public double RealityLevel
        {
            get => realityLevel;
            set
            {
                // Assigning the current value again neither sets the flag nor raises the event.
                // The flag is only ever set to true here.
                if (realityLevel != value)
                {
                    realityLevel = value;
                    RealityLevelModified = true;
                    RealityLevelModifiedAction?.Invoke();
                }
            }
        }
        
        public GroupRideReality RideReality { get; set; }
       
        public DraftingController DraftingController { get; }
        
        public double Climb { get; private set; }
        public double AccelerationFactor { get; private set; }
        
        public bool RealityLevelModified { get; private set; }
        public event Action RealityLevelModifiedAction;
        
        public bool RouteDistanceModified { get; private set; }
        public event Action<RouteDistanceModifiedData> RouteDistanceModifiedAction;

        /// <summary>
        /// Position at the end of the previous update, or after BackToStart. Jump detection
        /// compares against this rather than the pre-move distance, so changes to RouteDistance
        /// made between updates are caught too.
        /// </summary>
        private double lastRouteDistance;
        
        private static bool Debug => Log.IsDebugEnabled;
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        public override void BackToStart()
        {
            base.BackToStart();
            // Resets the baseline so that returning to the start is not reported as a jump on the
            // next update.
            lastRouteDistance = RouteDistance;
        }

        protected override void InitializeSamplesBuffers()
        {
            AddAttributeBuffer(SydenorAttribute.Power);
            AddAttributeBuffer(SydenorAttribute.Speed);
            AddAttributeBuffer(SydenorAttribute.Distance);
            AddAttributeBuffer(SydenorAttribute.Latitude);
            AddAttributeBuffer(SydenorAttribute.Longitude);
            AddAttributeBuffer(SydenorAttribute.Altitude);
        }

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            if (attribute == SydenorAttribute.Latitude)
            {
                return Route != null ? Route.GetLatLon(RouteDistance).x : double.NaN;
            }

            if (attribute == SydenorAttribute.Longitude)
            {
                return Route != null ? Route.GetLatLon(RouteDistance).y : double.NaN;
            }
            
            if (attribute == SydenorAttribute.Altitude)
            {
                return Route.GetElevation(RouteDistance);
            }

            if (attribute == SydenorAttribute.RealityLevel)
            {
                // Comes from the group ride reality, not from this rider's own RealityLevel
                // property, and is NaN when no group ride reality is set.
                return RideReality?.RealityLevel ?? double.NaN;
            }

            return base.GetCurrentValue(attribute);
        }
        
        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            base.UpdateCurrentValues(deltaTime, deltaTrainingTime);

            if (!RealRider.ShouldUpdateCurrentValues(deltaTrainingTime))
            {
                return;
            }
            
            // The slope is sampled at the position before this update's move.
            var slope = Route.GetSlope(RouteDistance);
            
            Speed = CalculateCurrentSpeedCycling(deltaTime, slope);

            UpdateAccelerationFactor(deltaTime);
                
            // The pre-move distance bounds the climb added for this update.
            var oldRouteDistance = RouteDistance;
            UpdateDistance(deltaTrainingTime);
            // With a deltaTrainingTime of 0.5, the limit is 0.5 × 20 × 1.1 = 11. A 12 unit
            // advance, or any move backwards, counts as a jump.
            CheckRouteDistanceModified(lastRouteDistance, RouteDistance, deltaTrainingTime);
            lastRouteDistance = RouteDistance;

            var climb = Route.GetClimbBetween(oldRouteDistance, RouteDistance);
            Climb += climb;
            
            // The NaN check lets the first update's slope set the initial maximum, even when that
            // slope is negative.
            if (double.IsNaN(MaxSlope) || slope > MaxSlope)
            {
                MaxSlope = slope;
            }
        }
        
        /// <summary>
        /// NaN power counts as zero. Only uphill slopes are scaled: 8% at reality 0.5 becomes 4%,
        /// while descents stay unchanged. The slope is a by-value copy, so MaxSlope still sees the
        /// raw value.
        /// </summary>
        private double CalculateCurrentSpeedCycling(double deltaTime, double slope)
        {
            var power = GetCurrentValue(SydenorAttribute.Power);
            if (double.IsNaN(power))
            {
                power = 0.0;
            }
            
            if (slope > 0)
            {
                slope *= RealityLevel;
            }
            
            // Without a group ride reality, a force coefficient of 1 is passed.
            var drag = RideReality?.ForceReductionCoefficient ?? 1;

            return PhysicalModel.CalculateSpeed(Speed, power, slope, DraftingController.Factor, deltaTime, drag);
        }
        
        /// <summary>
        /// Acceleration means current power is more than 100 W above its 5-second moving average,
        /// while that average exceeds half of FTP. The factor rises by 0.5 per second while
        /// accelerating and falls by 0.2 per second otherwise, clamped to 0..1. From 0, it reaches
        /// 1 after 2 seconds of acceleration. From 1, it returns to 0 after 5 seconds.
        /// </summary>
        private void UpdateAccelerationFactor(double deltaTime)
        {
            var power = GetCurrentValue(SydenorAttribute.Power);
            var wavgShortPower = samplesBuffers[SydenorAttribute.Power].GetMovingAverage(PeakPowerExtension.DurationInSeconds(ValuesBufferStatsTimeSpan.TimeSpan5Seconds));
            
            var isAccelerating = !double.IsNaN(wavgShortPower) && !double.IsNaN(power) && power > wavgShortPower + 100.0 && wavgShortPower > Ftp / 2.0;
            if (isAccelerating)
            {
                AccelerationFactor += (deltaTime / 2.0);
            }
            else
            {
                AccelerationFactor -= (deltaTime / 5.0);
            }

            AccelerationFactor = Mathd.Clamp01(AccelerationFactor);
        }

        private void CheckRouteDistanceModified(double oldDistance, double newDistance, double deltaTrainingTime)
        {
            var distanceDelta = newDistance - oldDistance;
            if (distanceDelta < 0.0)
            {
                HandleRouteDistanceModified(oldDistance, newDistance, deltaTrainingTime);
                return;
            }
            
            // Allows 20 distance units per second of training time, plus a 10% margin.
            var maxSpeedDistancePerSecond = deltaTrainingTime * 20.0;
            
            maxSpeedDistancePerSecond *= 1.1;
            
            if (distanceDelta > maxSpeedDistancePerSecond)
            {
                HandleRouteDistanceModified(oldDistance, newDistance, deltaTrainingTime);
            }
        }
        
        /// <summary>
        /// The flag is only ever set to true. Speed is capped so the rider does not carry full
        /// speed from the old position into the new one.
        /// </summary>
        private void HandleRouteDistanceModified(double oldDistance, double newDistance, double deltaTrainingTime)
        {
            RouteDistanceModified = true;

            if (Speed > MaxPostTeleportSpeed)
            {
                Speed = MaxPostTeleportSpeed;
            }

            // The event data is only built when something is subscribed.
            if (RouteDistanceModifiedAction != null)
            {
                var data = new RouteDistanceModifiedData()
                {
                    OldDistance = oldDistance,
                    NewDistance = newDistance,
                    DeltaTime = deltaTrainingTime,
                };
                RouteDistanceModifiedAction(data);
            }
        }

        protected override void UpdateAchievements()
        {
            base.UpdateAchievements();
            // Reports the total climb accumulated since construction under the "sample" key.
            CareerSession.UpdateAchievements(CareerAchievementSampleAttribute.Elevation, new Dictionary<string, double>() { {"sample", Climb} });
        }
        
        private const double MaxPostTeleportSpeed = 3.0;
    }
}
