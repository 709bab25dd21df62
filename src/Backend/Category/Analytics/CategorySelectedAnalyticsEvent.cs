/*
 * Builds a category-selected analytics event with chained setters that record parameters on a
 * collector, which the event manager creates with a 1.5-second delay. Each With method returns the
 * same instance, so calls can be chained before SendAsync. The event is sent only when a category
 * id has a value.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Category.Analytics
{
    public class CategorySelectedAnalyticsEvent : ICategorySelectedAnalyticsEvent
    {
        private const string EventName = "category_selected_event";
        private static readonly TimeSpan EventDelay = TimeSpan.FromSeconds(1.5);

        private readonly IAnalyticEventDataCollector eventDataCollector;

        /// <summary>
        /// A null event manager leaves the collector null.
        /// </summary>
        public CategorySelectedAnalyticsEvent(IAnalyticEventManager eventManager) => eventDataCollector = eventManager?.CreateEventDataCollector(EventName, EventDelay);

        public ICategorySelectedAnalyticsEvent WithCategoryId(int? categoryId)
        {
            eventDataCollector.WithParameterValue("category_id", categoryId);
            return this;
        }

        public ICategorySelectedAnalyticsEvent WithOrderBy(RouteOrderType param)
        {
            // Enum values are converted with ToAnalyticValue before they are stored; the order
            // type below is handled the same way.
            eventDataCollector.WithParameterValue("order_by", param.ToAnalyticValue());
            return this;
        }

        public ICategorySelectedAnalyticsEvent WithOrderType(RouteOrder type)
        {
            eventDataCollector.WithParameterValue("order_type", type.ToAnalyticValue());
            return this;
        }

        public ICategorySelectedAnalyticsEvent WithArFirst(bool arFirst)
        {
            eventDataCollector.WithParameterValue("ar_first", arFirst);
            return this;
        }

        public ICategorySelectedAnalyticsEvent WithArOnly(bool arOnly)
        {
            eventDataCollector.WithParameterValue("ar_only", arOnly);
            return this;
        }

        public async Task SendAsync()
        {
            // Both conditions must hold: at least one custom parameter is set, and category_id is
            // present with a value. Otherwise nothing is sent.
            if (eventDataCollector.HasCustomParams
                && eventDataCollector.ContainsAndHasValue("category_id"))
            {
                await eventDataCollector.SendAsync();
            }
        }
    }
}
