/*
 * Route sorting: RouteOrder gives the direction, RouteOrderType the field sorted by.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum RouteOrder
    {
        Ascending,
        Descending
    }

    public enum RouteOrderType
    {
        Name,
        Distance,
        Duration,
        Rating,
        Riders,
        MaxGrade,
    }
}
