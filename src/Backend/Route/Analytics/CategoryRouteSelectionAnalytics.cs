/*
 * Builds one route-selected event and one category-selected event from a single event manager, and
 * passes each fluent setter's value to both events so they carry the same filter state. Only two
 * setters send anything: WithRouteId sends the route event and WithCategoryId sends the category
 * event. Sending happens inside those setters, so the order of calls decides which values an event
 * holds when it is sent. Every setter returns this, so calls can be chained.
 */
using System;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Category.Analytics;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route.Analytics
{
    public class CategoryRouteSelectionAnalytics : ICategoryRouteSelectionAnalytics
    {
        private readonly IRouteSelectedAnalyticsEvent routeSelectedAnalyticsEvent;
        private readonly ICategorySelectedAnalyticsEvent categorySelectionAnalytics;

        public CategoryRouteSelectionAnalytics(IAnalyticEventManager analyticEventManager)
        {
            // Both events are built from this manager, so a null manager is rejected before either
            // event exists.
            if (analyticEventManager == null)
            {
                throw new ArgumentNullException(nameof(analyticEventManager));
            }

            routeSelectedAnalyticsEvent = new RouteSelectedAnalyticsEvent(analyticEventManager);
            categorySelectionAnalytics = new CategorySelectedAnalyticsEvent(analyticEventManager);
        }

        public ICategoryRouteSelectionAnalytics WithRouteId(int routeId, bool isInSearch)
        {
            // A selection made from search sends no route event at all, but the chain still
            // continues because this is returned either way.
            if (!isInSearch)
            {
                // The send is started but not awaited, so this method neither waits for it nor
                // sees its outcome.
                routeSelectedAnalyticsEvent.WithRouteId(routeId).SendAsync();
            }

            return this;
        }

        public ICategoryRouteSelectionAnalytics WithCategoryId(int categoryId)
        {
            // Zero and negative ids mean "no category". For example, 0 clears the category to null
            // on both events and sends nothing.
            if (categoryId > 0)
            {
                // The id is stored on the route event so that a later WithRouteId send can include
                // it.
                routeSelectedAnalyticsEvent.WithCategoryId(categoryId);
                categorySelectionAnalytics.WithCategoryId(categoryId).SendAsync();
            }
            else
            {
                routeSelectedAnalyticsEvent.WithCategoryId(null);
                categorySelectionAnalytics.WithCategoryId(null);
            }

            return this;
        }

        public ICategoryRouteSelectionAnalytics WithOrderBy(RouteOrderType param)
        {
            routeSelectedAnalyticsEvent.WithOrderBy(param);
            categorySelectionAnalytics.WithOrderBy(param);
            return this;
        }

        public ICategoryRouteSelectionAnalytics WithOrderType(RouteOrder type)
        {
            routeSelectedAnalyticsEvent.WithOrderType(type);
            categorySelectionAnalytics.WithOrderType(type);
            return this;
        }

        public ICategoryRouteSelectionAnalytics WithArFirst(bool arFirst)
        {
            routeSelectedAnalyticsEvent.WithArFirst(arFirst);
            categorySelectionAnalytics.WithArFirst(arFirst);
            return this;
        }

        public ICategoryRouteSelectionAnalytics WithArOnly(bool arOnly)
        {
            routeSelectedAnalyticsEvent.WithArOnly(arOnly);
            categorySelectionAnalytics.WithArOnly(arOnly);
            return this;
        }
    }
}
