/*
 * Builds a GET request to the gateway's multiplayer riders-count path for one route. It sends
 * routeId as a query parameter, sets a 15-second Timeout, and types the reply as
 * RidersCountResponseData.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Route
{
    public class ApiGatewayOperationRidersCount : BaseApiGatewayOperation<RidersCountResponseData>
    {
        private const string UriPath = "/multiplayer/riders/count";

        public ApiGatewayOperationRidersCount(int routeId, CancellationToken cancellationToken = default) : base(HttpMethod.Get, UriPath, cancellationToken: cancellationToken)
        {
            Timeout = System.TimeSpan.FromSeconds(15);
            AppendQueryParam("routeId", routeId);
        }
    }
}
