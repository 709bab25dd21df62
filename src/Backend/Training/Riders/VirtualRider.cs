/*
 * Replays a recorded ride along a route instead of simulating one. Each update looks up the speed
 * and distance series at the elapsed training time and copies the values onto the rider. Distance
 * is clamped to the route length, and FinishLineCrossed is raised on the update that reaches the
 * end. On construction, each series is copied and padded with a leading value, and a distance
 * series that ends short is raised to the route length. When a distance series exists, speed is
 * then rebuilt from successive distance differences. Static helpers map gender to avatar preset
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mapbox.Utils;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using UnityEngine;
using UnityEngine.Serialization;

namespace Sydenor.Backend.Training.Riders
{
    public class VirtualRider: SydenorRider, IRouteRider
    {
        public event Action<IRouteRider> FinishLineCrossed = _ => { };

        double timeOffset;
        
        /// <summary>
        /// Only male and female have entries; any other gender gets null from GetAvatarPreset.
        /// </summary>
        private static readonly Dictionary<UserGender, String> Presets = new Dictionary<UserGender, String>()
        {
            {UserGender.Male, "5"},
            {UserGender.Female, "6"}
        };
        
        public static String GetAvatarPreset(UserGender gender)
        {
            String result;
            return Presets.TryGetValue(gender, out result) ? result : null;
        }

        public static IEnumerable<String> GetAllPresets()
        {
            return Presets.Values;
        }
        
        public VirtualRider(VirtualRiderSettings settings) : base(settings)
        {
            Username = settings.UserName;
            RiderType = settings.RiderType;
            JerseyId = settings.JerseyId;
            Gender = settings.Gender;
            AvatarUrl = settings.AvatarUrl;
            Ftp = settings.Ftp;
            Route = settings.Route;
            UserId = settings.UserId;

            lapCount = 1;
            // Defaults to a single lap covering the whole route.
            lapLength = settings.Route.Length;
            FinishTime = Double.MaxValue;

            // Must run after Route is assigned, because padding the distance series reads
            // Route.Length.
            PrepareSamples(settings.TimeSeries);
            AvatarSetup = settings.AvatarSetup;
        }

        public int Id
        {
            get => riderId;
            set => riderId = value;
        }
        
        public VirtualRiderType RiderType { get; private set; }

        public Trajectory Route { get; private set; }

        public double RouteDistance { get; set; }

        /// <summary>
        /// Only with more than one lap is the distance folded into the current lap through the
        /// helper.
        /// </summary>
        public double LapDistance => lapCount > 1 ? MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength) : RouteDistance;
        public bool IsAtFinish => (RouteDistance >= Route.Length);
        public double FinishTime { get; private set; }

        public int JerseyId { get; protected set; }

        public override string NameShort => Username;

        public override string NameLong => Username;
        public bool HiddenInRiderListViews { get; set; }

        public UserAvatarSetup AvatarSetup { get; }

        public void BackToStart()
        {
            RouteDistance = 0;
            Speed = 0;
            // Restarts the replay clock so lookups begin again from the start of the series.
            timeOffset = TrainingTime;
            FinishTime = Double.MaxValue;
        }

        private int lapCount;
        private double lapLength;
        
        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }
        
        public void SetUserColor(Color userColor)
        {
            UserColor = userColor;
        }
        
        public void SetSkinColor(Color skinColor)
        {
            SkinColor = skinColor;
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

            if (!SupportAttribute(attribute))
            {
                return double.NaN;
            }

            // Unlike the test rider, StartTimeOffset is added here: with TrainingTime 50,
            // timeOffset 20 and StartTimeOffset 5, the lookup is at 35 seconds.
            var timeSeconds = TrainingTime - timeOffset + StartTimeOffset;

            return ActivityValuesBuffer.GetValue(allSamples[attribute], timeSeconds);
        }
        
        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            // A NaN lookup leaves the previous speed in place.
            var speed = GetCurrentValue(SydenorAttribute.Speed);
            if (!double.IsNaN(speed))
            {
                Speed = speed;
            }

            var oldRouteDistance = RouteDistance;
            var distance = GetCurrentValue(SydenorAttribute.Distance);
            if (!double.IsNaN(distance))
            {
                // A NaN distance leaves the rider where it is.
                RouteDistance = Math.Min(distance, Route.Length);
            }

            // Because distance is clamped, this is true on only one update until BackToStart.
            var justFinished = oldRouteDistance < Route.Length && RouteDistance >= Route.Length;
            if (justFinished)
            {
                FinishTime = TrainingTime + StartTimeOffset;
                FinishLineCrossed(this);
            }
        }
        
        private Dictionary<SydenorAttribute, List<double>> allSamples;
        
        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return allSamples.ContainsKey(attribute);
        }

        private void PrepareSamples(Dictionary<SydenorAttribute, List<double>> timeseries)
        {
            allSamples = new Dictionary<SydenorAttribute, List<double>>();
            // The lists are copied so that padding below leaves the caller's series unchanged.
            foreach (var key in timeseries.Keys)
            {
                var values = new List<double>(timeseries[key]);
                allSamples.Add(key, values);
            }

            // Only list contents change in this loop, so the dictionary itself is not modified
            // while its keys are enumerated.
            foreach (var key in allSamples.Keys)
            {
                var samples = allSamples[key];
                if (samples == null || samples.Count == 0)
                {
                    continue;
                }
                
                // Speed and distance get a leading 0 so the replay starts at rest at the route
                // start.
                if (key == SydenorAttribute.Speed)
                {
                    samples.Insert(0, 0);
                    continue;
                }
                
                if (key == SydenorAttribute.Distance)
                {
                    samples.Insert(0, 0);
                    // With a route of 10000 and a last sample of 9980, the last sample becomes
                    // 10000 so the replay reaches the finish. The value is replaced, not appended.
                    if (samples.Last() < Route.Length)
                    {
                        samples[samples.Count - 1] = Route.Length;
                    }
                    continue;
                }
                
                // Other attributes repeat their first value: power [200, 210] becomes [200, 200,
                // 210].
                samples.Insert(0, samples[0]);
            }

            CalculateSpeedsFromDistances();
        }
        
        /// <summary>
        /// Each speed is the difference between neighbouring distance samples, clamped to 0..20.
        /// Distances [0, 5, 30, 28] give speeds [0, 5, 20, 0]. The result replaces any recorded
        /// speed series.
        /// </summary>
        void CalculateSpeedsFromDistances()
        {
            if (!allSamples.TryGetValue(SydenorAttribute.Distance, out var distances))
            {
                return;
            }
            
            var currentSpeeds = new List<double>();
            currentSpeeds.Add(0);
            
            for (int i = 1; i < distances.Count; i++)
            {
                var dist = distances[i] - distances[i - 1];
                dist = VTMath.Clamp(dist, 0, 20);
                currentSpeeds.Add(dist);
            }

            allSamples[SydenorAttribute.Speed] = currentSpeeds;
        }
    }
}
