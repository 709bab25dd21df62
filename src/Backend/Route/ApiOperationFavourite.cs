/*
 * Adds or removes one route from the user's favourites at a single path. The Add type selects PUT
 * and any other type selects DELETE, and SetUpParameters sends the route id as a decimal string
 * under the key routeid.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route
{
    public class ApiOperationFavourite : ApiOperation
    {
        private readonly OperationFavouriteType type;
        private readonly int routeId;

        protected override string Uri => "/user/route/favourite";

        protected override HttpMethod HttpMethod => type == OperationFavouriteType.Add ? HttpMethod.Put : HttpMethod.Delete;

        public ApiOperationFavourite(int routeId, OperationFavouriteType type) : base()
        {
            this.routeId = routeId;
            this.type = type;
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["routeid"] = routeId.ToString();
        }
    }
}
