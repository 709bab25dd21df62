/*
 * Builds and sends the route_selected_by_category_event analytics event. A collector is created
 * from the event manager at construction. Each With method adds one parameter and returns this so
 * the calls chain, and SendAsync sends only once the required parameters are present. One instance
 * holds one collector, so it describes a single selection.
 */
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;
using System.Threading.Tasks;
using NLog;

namespace Sydenor.Backend.Route.Analytics
{

    public class RouteSelectedAnalyticsEvent : IRouteSelectedAnalyticsEvent
    {
        private const string EventName = "route_selected_by_category_event";

        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private readonly IAnalyticEventDataCollector eventDataCollector;

        public RouteSelectedAnalyticsEvent(IAnalyticEventManager eventManager)
        {
            eventDataCollector = eventManager?.CreateEventDataCollector(EventName);
        }

        public IRouteSelectedAnalyticsEvent WithRouteId(int routeId)
        {
            eventDataCollector.WithParameterValue("route_id", routeId);
            return this;
        }

        public IRouteSelectedAnalyticsEvent WithCategoryId(int? categoryId)
        {
            eventDataCollector.WithParameterValue("category_id", categoryId);
            return this;
        }

        public IRouteSelectedAnalyticsEvent WithOrderBy(RouteOrderType param)
        {
            // The order enums are stored in their ToAnalyticValue form.
            eventDataCollector.WithParameterValue("order_by", param.ToAnalyticValue());
            return this;
        }

        public IRouteSelectedAnalyticsEvent WithOrderType(RouteOrder type)
        {
            eventDataCollector.WithParameterValue("order_type", type.ToAnalyticValue());
            return this;
        }

        public IRouteSelectedAnalyticsEvent WithArFirst(bool arFirst)
        {
            eventDataCollector.WithParameterValue("ar_first", arFirst);
            return this;
        }
        
        public IRouteSelectedAnalyticsEvent WithArOnly(bool arOnly)
        {
            eventDataCollector.WithParameterValue("ar_only",  arOnly);
            return this;
        }
        
        public async Task SendAsync()
        {
            // Sends only when custom parameters exist and both route_id and category_id were
            // added; otherwise nothing is sent.
            if (eventDataCollector.HasCustomParams && eventDataCollector.ContainParams("route_id") && eventDataCollector.ContainParams("category_id"))
            {
                await eventDataCollector.SendAsync();
            }
            else
            {
                Log.Warn($"Event {EventName} can not be sent, it is empty.");
            }
        }

    }

}
