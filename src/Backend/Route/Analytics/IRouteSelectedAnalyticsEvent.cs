/*
 * Chainable route-selection analytics event: each With method takes one value (route, nullable
 * category, sort order, AR flags) and returns the interface, so calls chain until SendAsync sends
 * it.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Route.Analytics
{
    public interface IRouteSelectedAnalyticsEvent
    {
        public IRouteSelectedAnalyticsEvent WithRouteId(int routeId);
        public IRouteSelectedAnalyticsEvent WithCategoryId(int? categoryId);
        public IRouteSelectedAnalyticsEvent WithOrderBy(User.Settings.RouteOrderType param);
        public IRouteSelectedAnalyticsEvent WithOrderType(User.Settings.RouteOrder type);        
        public IRouteSelectedAnalyticsEvent WithArFirst(bool arFirst);
        public IRouteSelectedAnalyticsEvent WithArOnly(bool arOnly);

        Task SendAsync();
    }
}
