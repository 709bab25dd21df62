/*
 * Requests the recommended routes and hands the returned JSON array to
 * RouteDataFactory.ParseRecommended, which turns it into a read-only list of recommendation data.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route.Recommendation;

namespace Sydenor.Backend.Route
{
    public class ApiOperationGetRecommendedList : ApiOperation<IReadOnlyList<RouteRecommendationData>>
    {
        protected override string Uri => "/route/recommended";

        protected override IReadOnlyList<RouteRecommendationData> ParseResultArray(IList<object> json)
        {
            return RouteDataFactory.ParseRecommended(json);
        }
    }
}
