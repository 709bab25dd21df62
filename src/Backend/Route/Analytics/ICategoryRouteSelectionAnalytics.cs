/*
 * Fluent builder for route selection analytics within a category. Each With method records one
 * detail and returns an ICategoryRouteSelectionAnalytics, so calls chain.
 */
using System;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route.Analytics
{
    public interface ICategoryRouteSelectionAnalytics
    {
        ICategoryRouteSelectionAnalytics WithRouteId(int routeId, bool isInSearch);

        ICategoryRouteSelectionAnalytics WithCategoryId(int categoryId);

        ICategoryRouteSelectionAnalytics WithOrderBy(RouteOrderType param);

        ICategoryRouteSelectionAnalytics WithOrderType(RouteOrder type);

        [Obsolete]
        ICategoryRouteSelectionAnalytics WithArFirst(bool arFirst);

        ICategoryRouteSelectionAnalytics WithArOnly(bool arOnly);
    }
}
