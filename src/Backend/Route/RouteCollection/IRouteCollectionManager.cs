/*
 * Looks up a route collection asynchronously by its RouteCollectionType.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Route.RouteCollection
{
    public interface IRouteCollectionManager
    {
        Task<RouteCollection> GetCollectionAsync(RouteCollectionType collectionType);
    }
}
