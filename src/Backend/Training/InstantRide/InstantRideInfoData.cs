namespace Sydenor.Backend.Training.InstantRide
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Object equivallent to parsed json instant ride info data.
    /// </summary>
    [Serializable]
    public class InstantRideInfoData
    {
        /// <summary>
        ///  Instant ride ID.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Instant ride name.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Identificator of the route that will be ridden.
        /// </summary>
        [DataMember(Name = "routeid")]
        public int RouteId { get; set; }

        /// <summary>
        /// Identificator of the rider who plays the leader.
        /// </summary>
        [DataMember(Name = "leaderid")]
        public int LeaderId { get; set; }

        /// <summary>
        /// Instant ride difficulty. 
        /// </summary>
        /// <remarks>The difficulty is a string value.</remarks>
        [DataMember(Name = "difficulty")]
        public string DifficultyStringValue { get; set; }        

        /// <summary>
        /// W/kg set by leader
        /// </summary>
        [DataMember(Name = "leaderWattsPerKg")]
        public double LeaderWattsPerKg { get; set; }

        /// <summary>
        /// Current leader's weight.
        /// If it is different than 0, then the value overrides a weight specified in leader data.
        /// </summary>
        [DataMember(Name = "leaderWeightKg")]
        public double LeaderWeight { get; set; }

        /// <summary>
        /// Url for image with map and height profile of the instant ride's route.
        /// </summary>
        [DataMember(Name = "routeImageUrl")]
        public string RouteImageUrl { get; set; }

        /// <summary>
        /// Url of CDN with downloadable leader routei data.
        /// </summary>
        [DataMember(Name = "virtualLeaderTimeSeriesUrl")]
        public string VirtualLeaderTimeSeriesUrl { get; set; }
         
        /// <summary>
        /// Start of the instant ride.
        /// </summary>
        [DataMember(Name = "startTime")]
        public DateTime StartTime { get; set; }
                
        /// <summary>
        /// Finish of the instant ride.
        /// </summary>
        [DataMember(Name = "finishTime")]
        public DateTime FinishTime { get; set; }
    }
}
