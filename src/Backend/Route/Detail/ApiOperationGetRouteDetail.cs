/*
 * Fetches one route's details from "/route/detail", sending "v" as "2" and the route id as a
 * string. The returned JSON object is turned into RouteDetailData by RouteDataFactory.ParseDetail.
 * The ApiOperation base drives the request using Uri, SetUpParameters and the parse override.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Route.Detail
{
    public class ApiOperationGetRouteDetail : ApiOperation<RouteDetailData>
    {
        private readonly int routeId;

        /// <summary>
        /// A null apiManager is passed to the base unchanged.
        /// </summary>
        public ApiOperationGetRouteDetail(int routeId, ApiManager apiManager = null) : base(apiManager)
        {
            this.routeId = routeId;
        }

        protected override string Uri
        {
            get { return "/route/detail"; }
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["v"] = "2";
            p["routeid"] = routeId.ToString();
        }

        protected override RouteDetailData ParseResultObject(IDictionary<string, object> json)
        {
            return RouteDataFactory.ParseDetail(json);
        }
    }
}
