
/*
 * Four route collection kinds, each matched by a RouteCollectionConstants name.
 */
namespace Sydenor.Backend.Route.RouteCollection
{
    public enum RouteCollectionType
    {
        Favorites,
        Downloaded,
        Unfinished, 
        Challenge
    }
}
