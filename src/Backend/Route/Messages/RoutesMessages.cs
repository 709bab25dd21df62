/*
 * Defines the messages published when route categories or route details are refreshed, or when a
 * route is selected.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;

namespace Sydenor.Backend.Route.Messages
{
    /// <summary>
    /// Adds no members; subscribers can tell route category refreshes apart from other category
    /// refreshes by the message type.
    /// </summary>
    public class RouteCategoriesRefreshedMessage : CategoriesRefreshedMessage
    {
        public RouteCategoriesRefreshedMessage(IReadOnlyList<CategoryData> categories) : base(categories)
        {
        }
    }

    public class RouteDetailRefreshedMessage
    {
        public int RouteId { get; }
        public RouteDetailData RouteDetail { get; }

        /// <summary>
        /// A failed refresh is still published with its RouteId; only the null detail marks it as
        /// unsuccessful.
        /// </summary>
        public bool Success
        {
            get { return RouteDetail != null; }
        }

        public RouteDetailRefreshedMessage(int routeId, RouteDetailData routeDetail)
        {
            RouteId = routeId;
            RouteDetail = routeDetail;
        }
    }

    public class RouteSelectedMessage
    {
        public int RouteId { get; }
        public RouteInfoData RouteInfo { get; }

        public bool Persistent { get; }

        /// <summary>
        /// Persistent is true unless the caller passes false.
        /// </summary>
        public RouteSelectedMessage(int routeId, RouteInfoData routeInfo, bool persistent = true)
        {
            RouteId = routeId;
            RouteInfo = routeInfo;
            Persistent = persistent;
        }
    }
}
