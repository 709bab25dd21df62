/*
 * Defines two route API calls. One lists routes for a category or a search filter and parses the
 * JSON array into route infos through RouteDataFactory. The other posts a star rating for a route.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route.Info;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Lists routes: those of one category, or those matching a search. Members in a new trial
    /// ask for AR routes, first or only.
    /// </summary>
    public class ApiOperationGetRoutesList : ApiOperation<IReadOnlyList<RouteInfoData>>
    {
        private readonly RouteSearchFilter filter;

        public ApiOperationGetRoutesList(int categoryId, bool arFirst) : base(null)
        {
            // SupportsAr copies arFirst, so true sends both supportsar and arfirst. For example,
            // (3, true) sends category=3, supportsar=true, arfirst=true, and (0, false) sends no
            // parameters.
            filter = new RouteSearchFilter { CategoryId = categoryId, ArFirst = arFirst, SupportsAr = arFirst };
        }

        public ApiOperationGetRoutesList(RouteSearchFilter filter) : base(null)
        {
            this.filter = filter;
        }

        protected override string Uri => "/route/list";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Only set criteria are sent.
            if (filter.CategoryId > 0)
                p["category"] = filter.CategoryId.ToString();
            // An empty name counts as no search text.
            if (!string.IsNullOrEmpty(filter.Name))
                p["name"] = filter.Name;
            if (filter.SupportsAr)
                p["supportsar"] = "true";
            if (filter.ArFirst)
                p["arfirst"] = "true";
        }

        protected override IReadOnlyList<RouteInfoData> ParseResultArray(IList<object> json)
        {
            return RouteDataFactory.ParseRoutesInfo(json);
        }
    }

    /// <summary>
    /// Rates a route, 1 to 5 stars.
    /// </summary>
    public class ApiOperationRateRoute : ApiOperation
    {
        private readonly int routeId;
        private readonly int rating;

        public ApiOperationRateRoute(int routeId, int rating) : base(null)
        {
            this.routeId = routeId;
            this.rating = rating;
        }

        protected override string Uri => "/route/rate";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Both values go as their decimal strings in a POST to /route/rate; the server's
            // answer is not parsed into a result.
            p["routeid"] = routeId.ToString();
            p["rating"] = rating.ToString();
        }
    }
}
