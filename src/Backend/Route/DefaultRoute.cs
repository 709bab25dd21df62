using System;
using Sydenor.UI.Dashboard.Enums;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// The routes the app offers before the member picks one: the default route and the routes
    /// suggested to trial members by length. The route ids are product data that this build does
    /// not carry, so there is no default route (id 0, the "no route" id) and the trial lists are
    /// empty; callers then fall back to the member's own choices.
    /// </summary>
    public static class DefaultRoute
    {
        private static readonly int[] NoRoutes = Array.Empty<int>();

        /// <summary>
        /// Ids of the routes recommended to trial members.
        /// </summary>
        public static int[] TrialRecommendedRoutes => NoRoutes;

        /// <summary>
        /// The route selected when the member has none; 0 means no route.
        /// </summary>
        public static int GetDefaultRouteId()
        {
            return 0;
        }

        /// <summary>
        /// Trial route ids of one length group, in the order they are offered.
        /// </summary>
        public static int[] GetTrialRoutes(RouteSelectionType type)
        {
            return NoRoutes;
        }
    }
}
