using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Training
{
    /// <summary>
    /// Live training values shared by route and workout payloads. Sensors maps a sensor key to its
    /// current reading.
    /// </summary>
    public class AppTrainingData
    {
        [JsonProperty(PropertyName = "travelledDistance")]
        public double TravelledDistance { get; set; }
        
        [JsonProperty(PropertyName = "gpsPosition")]
        public GpsPositionData GpsPosition { get; set; }
        
        [JsonProperty(PropertyName = "mapDistance")]
        public double MapDistance { get; set; }
        
        [JsonProperty(PropertyName = "elapsedTime")]
        public double ElapsedTime { get; set; }
        
        [JsonProperty(PropertyName = "sensors")]
        public Dictionary<string, double> Sensors { get; set; }
    }

    /// <summary>
    /// Another rider on the route, with the position used to show them on the map.
    /// </summary>
    public class AppTrainingRiderData
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        
        [JsonProperty(PropertyName = "gpsPosition")]
        public GpsPositionData GpsPosition { get; set; }
        
        /// <summary>
        /// Distance from the beginning of the route.
        /// </summary>
        [JsonProperty(PropertyName = "mapDistance")]
        public double MapDistance { get; set; }
    }

    /// <summary>
    /// Route training payload. ElevationGain is a plain double, so it is still serialized when
    /// unknown; only ElevationToClimb can be null.
    /// </summary>
    public class AppTrainingRouteData : AppTrainingData
    {
        /// <summary>
        /// Total elevation gain the user has done during the training, 
        /// i.e. the sum of elevation gain. Missing if unknown. If an 
        /// elevation gain would be negative (downhill) its zero is added to the total.
        /// </summary>
        [JsonProperty(PropertyName = "elevationGain")]
        public double ElevationGain { get; set; }
        
        /// <summary>
        /// Legacy property, the same as elevationGain, conveys total 
        /// elevation the user has done on a route.
        /// </summary>
        [JsonProperty(PropertyName = "elevationToClimb")]
        public double? ElevationToClimb { get; set; }
        
        /// <summary>
        /// Other riders on the same route. May be null when none are set.
        /// </summary>
        [JsonProperty(PropertyName = "riders")]
        public List<AppTrainingRiderData> Riders { get; set; }
    }
    
    /// <summary>
    /// Workout training payload, which adds the interval progress.
    /// </summary>
    public class AppTrainingWorkoutData : AppTrainingData
    {
        /// <summary>
        /// The remaining time (in seconds) before training ends.
        /// </summary>
        [JsonProperty(PropertyName = "remainingTime")]
        public double RemainingTime { get; set; }
        
        /// <summary>
        /// Current interval number.
        /// </summary>
        [JsonProperty(PropertyName = "intervalId")]
        public int IntervalId { get; set; }
    }
}
