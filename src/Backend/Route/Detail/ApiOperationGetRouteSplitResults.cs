/*
 * Offers two ways to fetch a route's per-split leaderboard. The obsolete ApiOperation calls
 * "/route/splitresults" and parses a JSON array. The gateway operation issues a GET to
 * "/leaderboards/routes/{id}/splits" and then fills derived fields on every user result. Both
 * produce RouteSplitResultData collections.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia.Utils;

namespace Sydenor.Backend.Route.Detail
{
    [System.Obsolete("Use GetRouteSplitsResultsApiGatewayOperation instead.")]
    public class ApiOperationGetRouteSplitResults : ApiOperation<IReadOnlyList<RouteSplitResultData>>
    {
        private readonly int routeId;

        public ApiOperationGetRouteSplitResults(int routeId) : base()
        {
            this.routeId = routeId;
        }

        protected override string Uri
        {
            get { return "/route/splitresults"; }
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["routeid"] = routeId.ToString();
            // The formula versions go out as the literal string "[3]", written in JSON array form.
            p["formulaversions"] = "[3]";
        }

        protected override IReadOnlyList<RouteSplitResultData> ParseResultArray(IList<object> json)
        {
            return RouteDataFactory.ParseSplitResults(json);
        }
    }

    public class GetRouteSplitsResultsApiGatewayOperation : BaseAuthApiGatewayOperation<RouteSplitResultData[]>
    {
        /// <summary>
        /// The placeholder {0} takes the route id; for example, 42 gives
        /// "/leaderboards/routes/42/splits".
        /// </summary>
        private const string PathTemplate = "/leaderboards/routes/{0}/splits";

        public GetRouteSplitsResultsApiGatewayOperation(int routeId, System.Threading.CancellationToken token)
            : base(System.Net.Http.HttpMethod.Get, string.Format(PathTemplate, routeId), token)
        {
        }

        protected override async Task<RouteSplitResultData[]> ParseResponseAsync(System.Net.Http.HttpResponseMessage response)
        {
            var result = await base.ParseResponseAsync(response);

            // Fills the fields that have no DataMember mapping. Time is built from the millisecond
            // value, so 65000 becomes 1 minute 5 seconds. NameShort and NameLong both get
            // UserName.
            result.ForEach(s =>
            {
                s.UserResults.ForEach(r =>
                {
                    r.Time = System.TimeSpan.FromMilliseconds(r.TimeMilliseconds);
                    r.NameLong = r.UserName;
                    r.NameShort = r.UserName;
                });
            });

            return result;
        }
    }
}
