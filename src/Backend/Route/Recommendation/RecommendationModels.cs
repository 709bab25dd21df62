/*
 * Models for recommended routes. Each entry pairs a route with a RecommendationType reason and
 * optional reason attributes, such as user counts or a linked challenge.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route.Info;
using Sydenor.Utils;

namespace Sydenor.Backend.Route.Recommendation
{
    /// <summary>
    /// The counts are nullable, so null means "not supplied", as distinct from zero.
    /// </summary>
    public class RecommendationAttributesData
    {
        public int? UsersCount = null;
        public int? FriendsCount = null;
        public RecommendationChallengeAttributeData Challenge = null;
    }

    public class RecommendationChallengeAttributeData
    {
        public int ChallengeId;
        public string ChallengeName;
        public string ChallengeDetailUrl;
        public string ChallengeLogoUrl;
    }

    public class RecommendedRoutesRefreshedMessage
    {
        /// <summary>
        /// The reference cannot be reassigned, but the list itself can still change. The
        /// constructor stores the caller's list rather than a copy.
        /// </summary>
        public readonly List<RouteRecommendationData> RecommendedRoutes;

        public RecommendedRoutesRefreshedMessage(List<RouteRecommendationData> routes)
        {
            RecommendedRoutes = routes;
        }
    }

    public class RouteRecommendationData
    {
        public RouteInfoData Route;
        public RecommendationType Reason;
        public RecommendationAttributesData ReasonAttributes;
    }
}
