/*
 * Declares the entry points for creating analytics event collectors: plain, delayed by a TimeSpan,
 * grouped, and ready-made app-start and panorama events. It also creates typed event and context
 * collectors and registers a failure reason as context. A/B test analytics are sent directly as a
 * group and action pair.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.AnalyticsNew
{
    public interface IAnalyticEventManager
    {
        IAnalyticEventDataCollector CreateEventDataCollector(string eventName);

        IAnalyticEventDataCollector CreateEventDataCollector(string eventName, TimeSpan delay);

        IGroupAnalyticEventsDataCollector CreateEventGroupDataCollector();

        IAnalyticEventDataCollector CreateAppStartEvent();

        IAnalyticEventDataCollector CreatePanoramaUsedEvent(int routeId, bool allowPanorama, AnalyticPanoramaModeType mode);

        Task SendAbTestingAnalyticsAsync(string group, string action);

        /// <summary>
        /// T must implement IGenericAnalyticsEventDataCollector and is returned by type alone, with
        /// no event name passed.
        /// </summary>
        T CreateEventDataCollector<T>() where T  : IGenericAnalyticsEventDataCollector;
        
        T CreateContextDataCollector<T>() where T : IGenericAnalyticsContextDataCollector;

        void RegisterEventFailedContext(string reason);
    }
}
