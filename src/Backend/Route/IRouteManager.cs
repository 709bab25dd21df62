/*
 * Route lookups: route details load asynchronously, while single-route and per-category info
 * return synchronously, and the category call reports expiry of its data through an out flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Progress of a route for the user: not ridden, in progress or completed.
    /// </summary>
    public enum RouteCompletion
    {
        NotRidden, InProgress, Completed
    }

    public interface IRouteManager
    {
        Task<RouteDetailData> GetRouteDetailAsync(int routeId);
        RouteInfoData GetRouteInfo(int routeId);
        IReadOnlyList<RouteInfoData> GetRoutesInfo(int categoryId, out bool expired);
    }
}
