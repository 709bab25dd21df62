/*
 * Simulates a test rider on a route from supplied power and cadence sample series. Each update
 * reads power for the time elapsed since the last start. It turns that power into speed with the
 * physical model, on a staggered schedule set by SpeedUpdateRate, and then advances RouteDistance,
 * clamped at the route length. The update that reaches the end records FinishTime and raises
 * FinishLineCrossed. Speed, latitude and longitude are computed live. Other attributes come only
 * from the sample series registered at construction or through SetSamples, and are NaN otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.Training.Drafting;
using Sydenor.Backend.Training.Riders.Settings;
using PeldaRia.Trajectories;
using UnityEngine;
using UnityEngine.Serialization;

namespace Sydenor.Backend.Training.Riders
{
    public class TestRider: SydenorRider, IRouteRider
    {
        /// <summary>
        /// The no-op handler lets the event be raised without a null check.
        /// </summary>
        public event Action<IRouteRider> FinishLineCrossed = _ => { };

        /// <summary>
        /// Training time at the last BackToStart. Sample lookups are measured from here so the
        /// series replays from its beginning.
        /// </summary>
        double timeOffset;
        /// <summary>
        /// Speed is recomputed only on every Nth update; between those updates the previous speed
        /// is kept.
        /// </summary>
        public int SpeedUpdateRate { get; set; } = 1;

        public TestRider(TestRiderSettings settings): base(settings)
        {
            UserId = settings.TestRiderData.UserId;
            Username = settings.TestRiderData.UserName ?? "Test Rider";
            Gender = settings.TestRiderData.Gender;
            CountryCode = settings.TestRiderData.CountryCode;
            AvatarUrl = null;
            UserColor = settings.TestRiderData.UserColor;
            SkinColor = settings.TestRiderData.SkinColor;
            Ftp = 200;
            Route = settings.Route;
            // RealityLevel is get-only, so it stays 1 and uphill scaling leaves the slope
            // unchanged.
            RealityLevel = 1;
            // DraftingParameter is get-only and stays 0, so no drafting benefit reaches the speed
            // calculation.
            DraftingParameter = 0;
            RouteDistance = settings.TestRiderData.RouteDistance;
            
            // Defaults to a single lap covering the whole route.
            lapCount = 1;
            lapLength = settings.Route.Length;
            // MaxValue marks the rider as not yet finished.
            FinishTime = Double.MaxValue;
            AvatarSetup = settings.AvatarSetup;

            PrepareSamples(settings.TestRiderData);
        }

        public int Id
        {
            get => riderId;
            set => riderId = value;
        }

        public Trajectory Route { get; }

        public double RouteDistance { get; set; }

        /// <summary>
        /// Only with more than one lap is the distance folded into the current lap through the
        /// helper.
        /// </summary>
        public double LapDistance => lapCount <= 1 ? RouteDistance : MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength);
        
        /// <summary>
        /// Compares against the full route length, independent of the lap settings.
        /// </summary>
        public bool IsAtFinish => (RouteDistance >= Route.Length);
       
        public double FinishTime { get; private set; }

        public int JerseyId { get; set; }

        public double DraftingParameter { get; }

        public double RealityLevel { get; }

        public override string NameShort => Username;

        public override string NameLong => Username;

        public bool HiddenInRiderListViews { get; set; }

        public UserAvatarSetup AvatarSetup { get; }


        public void BackToStart()
        {
            RouteDistance = 0;
            Speed = 0;
            // Restarts the sample clock so power and cadence replay from their first values.
            timeOffset = TrainingTime;
            FinishTime = Double.MaxValue;
        }

        private int lapCount;
        private double lapLength;
        
        /// <summary>
        /// Only LapDistance uses these values; finishing still depends on Route.Length.
        /// </summary>
        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }
        
        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            if (attribute == SydenorAttribute.Speed)
            {
                return Speed;
            }
            
            if (attribute == SydenorAttribute.Latitude)
            {
                return Route != null ? Route.GetLatLon(RouteDistance).x : double.NaN;
            }

            if (attribute == SydenorAttribute.Longitude)
            {
                return Route != null ? Route.GetLatLon(RouteDistance).y : double.NaN;
            }

            if (!SupportAttribute(attribute))
            {
                return double.NaN;
            }

            // With TrainingTime 130 and timeOffset 100, the sample at 30 seconds is read.
            var timeSeconds = TrainingTime - timeOffset;

            return allSamples[attribute].GetValue(timeSeconds, true);
        }

        long updateCounter;
        
        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            // The counter advances even on updates that are skipped below.
            updateCounter++;
            
            // Without positive training time, neither speed nor distance changes.
            if (deltaTrainingTime <= 0)
            {
                return;
            }
            
            // The first update always computes speed. After that, adding Id staggers riders: with
            // a rate of 3, Id 1 recomputes at counts 2, 5, 8, and Id 2 at counts 1, 4, 7.
            if (updateCounter <= 1 || (updateCounter + Id) % SpeedUpdateRate == 0)
            {
                var power = GetCurrentValue(SydenorAttribute.Power);
                if (double.IsNaN(power))
                {
                    power = 0.0;
                }

                double slope = Route.GetSlope(RouteDistance);
                if (slope > 0)
                {
                    slope *= RealityLevel;
                }

                // The physics step uses deltaTime, while the distance step below uses
                // deltaTrainingTime. The force coefficient is fixed at 1.
                Speed = PhysicalModel.CalculateSpeed(Speed, power, slope, DraftingParameter, deltaTime, 1);
            }
            
            var trainingLength = Route.Length;
            var oldDistance = RouteDistance;
            var distanceStep = Speed * deltaTrainingTime;

            RouteDistance += distanceStep;
            // The clamp keeps the rider at the route end, so the finish condition below holds on
            // only one update until BackToStart.
            RouteDistance = Math.Min(RouteDistance, trainingLength);

            var justFinished = oldDistance < trainingLength && RouteDistance >= trainingLength;
            if (justFinished)
            {
                // Finish time is reported on the clock that includes the rider's start offset.
                FinishTime = TrainingTime + StartTimeOffset;
                FinishLineCrossed(this);
            }
        }

        private Dictionary<SydenorAttribute, TestRiderSamples> allSamples;
        
        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return allSamples.ContainsKey(attribute);
        }
        
        /// <summary>
        /// Passing null removes the attribute, so SupportAttribute returns false for it afterwards.
        /// </summary>
        public void SetSamples(SydenorAttribute attribute, TestRiderSamples samples)
        {
            if (samples != null)
            {
                allSamples[attribute] = samples;
            }
            else
            {
                allSamples.Remove(attribute);
            }
        }

        public TestRiderSamples GetSamples(SydenorAttribute attribute)
        {
            // Returns null when no series is registered for the attribute.
            return allSamples.GetValueOrDefault(attribute);
        }
            
        private void PrepareSamples(TestRiderData data)
        {
            // Only power and cadence series are taken from the data, and only when present.
            allSamples = new Dictionary<SydenorAttribute, TestRiderSamples>();

            if (data.PowerSamples != null)
            {
                allSamples.Add(SydenorAttribute.Power, data.PowerSamples);
            }

            if (data.CadenceSamples != null)
            {
                allSamples.Add(SydenorAttribute.Cadence, data.CadenceSamples);
            }
        }
    }
}
