namespace Sydenor.Backend.User.Settings
{
    /// <summary>
    /// The route list filter the member chose last, kept in the synced settings so the list opens
    /// the same way next time.
    /// </summary>
    public class LastSelectedRouteFilters
    {
        public ChangeRouteFilter LastRouteFilterCycling { get; set; } = new ChangeRouteFilter();
    }

    /// <summary>
    /// A route list filter: the category shown and the sort. A category id of null or below 0
    /// means none was chosen.
    /// </summary>
    public class ChangeRouteFilter
    {
        public int? CategoryId { get; set; }

        public RouteOrder? RouteOrder { get; set; }

        public RouteOrderType? RouteOrderType { get; set; }
    }
}
