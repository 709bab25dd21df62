/*
 * Serialization container for one trial challenge task as received from the service. Each property
 * maps to the JSON member named in its DataMember attribute.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sydenor.Backend.LiveSegment.Api.Model;

namespace Sydenor.Backend.TrialChallenge.Model.DataContainer
{
    public class TrialChallengeTaskData
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// The service's "orderingKey" becomes Order, which TrialChallengeItem sorts tasks by.
        /// </summary>
        [DataMember(Name = "orderingKey")]
        public int Order { get; set; }

        [DataMember(Name = "ghostsCount")]
        public int GhostCount { get; set; } = 0;

        [DataMember(Name = "type")]
        public TrialChallengeTaskType TaskType { get; set; }

        [DataMember(Name = "routeId")]
        public int RouteId { get; set; } = 0;

        [DataMember(Name = "workoutId")]
        public int WorkoutId { get; set; } = 0;

        [DataMember(Name = "imageUrl")]
        public string ImageUrl { get; set; }

        [DataMember(Name = "detailUrl")]
        public string DetailUrl { get; set; }

        [DataMember(Name = "stravaSegments")]
        public LiveSegmentsInfoData LiveSegmentsRawData { get; set; }
        
        /// <summary>
        /// Starts as an empty list; TrialChallengeTaskItem still treats a null list as empty.
        /// </summary>
        [DataMember(Name = "messagesToShow")] 
        public List<TrialChallengeTaskInstructionData> Instructions { get; set; } = new();
    }
}
