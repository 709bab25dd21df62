// Stand-in for Recombee.ApiClient.Bindings: the answer to a recommendation request.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Recombee.ApiClient.Bindings
{
    /// <summary>
    /// One recommended item: its id and the properties asked for.
    /// </summary>
    public class Recommendation
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("values")]
        public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// The recommended items and the id that later RecommendNextItems requests refer to.
    /// </summary>
    public class RecommendationResponse
    {
        [JsonProperty("recommId")]
        public string RecommId { get; set; }

        [JsonProperty("recomms")]
        public Recommendation[] Recomms { get; set; }
    }
}
