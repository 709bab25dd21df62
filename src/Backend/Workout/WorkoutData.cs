/*
 * JSON model of a workout, combining display fields with the Intervals timeline and the timed
 * Instructions that WorkoutDataExtension navigates.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sydenor.Backend.Category;
using Sydenor.Backend.Challenge;

namespace Sydenor.Backend.Workout
{
    public class WorkoutData : CategoryItemDataBase, IChallengeSegmentData
    {
        [JsonProperty("name")]
        public string Name;

        [JsonProperty("type")]
        public WorkoutType Type;

        /// <summary>
        /// Required.AllowNull means the certification key must be present in the JSON, though its
        /// value may be null.
        /// </summary>
        [JsonProperty("certification", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
        public WorkoutCertification Certification;

        [JsonProperty("author_user_id")]
        public int AuthorUserId;

        [JsonProperty("author_name")]
        public string AuthorName;

        [JsonProperty("description")]
        public string Description;

        [JsonProperty("tss")]
        public float Tss;

        [JsonProperty("if")]
        public float If;

        [JsonProperty("duration")]
        public float Duration;

        /// <summary>
        /// The key video_url feeds the preview URL, while the key video feeds the main video URL.
        /// </summary>
        [JsonProperty("video_url")]
        public string VideoPreviewUrl;

        [JsonProperty("video")]
        public string VideoUrl;

        [JsonProperty("is_favourite")]
        public bool IsFavourite;

        [JsonProperty("promo_picture_url")]
        public string PromoPictureUrl;

        /// <summary>
        /// Consecutive interval Durations form the workout timeline; their running sums are the
        /// boundaries that the extension methods search.
        /// </summary>
        [JsonProperty("intervals")]
        public List<WorkoutIntervalData> Intervals;

        [JsonProperty("instructions")]
        public List<WorkoutInstructionData> Instructions;

        [JsonProperty("recommended_route_id")]
        public int RecommendedRouteId;
        
        [JsonProperty("coins_for_completion")]
        public int CoinsForCompletion;
    }
}
