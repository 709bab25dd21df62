// Stand-in for Recombee.ApiClient.ApiRequests: the recommendation requests, each its API path
// and JSON body parameters (null ones are left out).
using System;
using System.Collections.Generic;

namespace Recombee.ApiClient.ApiRequests
{
    /// <summary>
    /// A POST request below the database's path.
    /// </summary>
    public abstract class Request
    {
        public abstract string Path { get; }

        public abstract Dictionary<string, object> BodyParameters();
    }

    /// <summary>
    /// Items similar to an item, for a user.
    /// </summary>
    public class RecommendItemsToItem : Request
    {
        private readonly string itemId;
        private readonly Dictionary<string, object> parameters;

        public RecommendItemsToItem(string itemId, string targetUserId, long count, string scenario, bool? cascadeCreate,
            bool? returnProperties, string[] includedProperties, string filter, string booster, object logic,
            double? userImpact, double? diversity, string minRelevance, double? rotationRate, double? rotationTime)
        {
            this.itemId = itemId;
            parameters = new Dictionary<string, object>
            {
                { "targetUserId", targetUserId },
                { "count", count },
                { "scenario", scenario },
                { "cascadeCreate", cascadeCreate },
                { "returnProperties", returnProperties },
                { "includedProperties", includedProperties },
                { "filter", filter },
                { "booster", booster },
                { "logic", logic },
                { "userImpact", userImpact },
                { "diversity", diversity },
                { "minRelevance", minRelevance },
                { "rotationRate", rotationRate },
                { "rotationTime", rotationTime }
            };
        }

        public override string Path => "/recomms/items/" + Uri.EscapeDataString(itemId) + "/items/";

        /// <summary>
        /// The same dictionary comes back on every call, nulls included; the Recombee client's
        /// requests leave unset parameters out of BodyParameters, while here RecombeeClient drops
        /// the nulls when sending.
        /// </summary>
        public override Dictionary<string, object> BodyParameters()
        {
            return parameters;
        }
    }

    /// <summary>
    /// More items following an earlier recommendation.
    /// </summary>
    public class RecommendNextItems : Request
    {
        private readonly string recommId;
        private readonly long count;

        public RecommendNextItems(string recommId, long count)
        {
            this.recommId = recommId;
            this.count = count;
        }

        public override string Path => "/recomms/next/items/" + Uri.EscapeDataString(recommId);

        public override Dictionary<string, object> BodyParameters()
        {
            return new Dictionary<string, object> { { "count", count } };
        }
    }
}
