/*
 * Holds several named events created through the manager and publishes them together in one
 * PublishAllAsync call. The caller fills each event through the collector returned by AddEvent or
 * by the indexer, and SendAllAsync then builds all of them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public class BasicGroupAnalyticEventsDataCollector : IGroupAnalyticEventsDataCollector
    {
        private readonly Dictionary<string, IAnalyticEventDataCollector> eventCollectors;
        private readonly IAnalyticEventManager analyticEventManager;
        private readonly IAnalyticEventPublisher analyticEventPublisher;

        public BasicGroupAnalyticEventsDataCollector(IAnalyticEventManager analyticEventManager, IAnalyticEventPublisher analyticEventPublisher)
        {
            eventCollectors = new Dictionary<string, IAnalyticEventDataCollector>();
            this.analyticEventManager = analyticEventManager;
            this.analyticEventPublisher = analyticEventPublisher;
        }
        public IAnalyticEventDataCollector AddEvent(string name)
        {
            var evt = analyticEventManager.CreateEventDataCollector(name);
            // Adding the same name twice throws ArgumentException, so each name appears once per
            // group.
            eventCollectors.Add(name, evt);
            return evt;
        }

        /// <summary>
        /// Throws KeyNotFoundException for any name not added through AddEvent.
        /// </summary>
        public IAnalyticEventDataCollector this[string name] => eventCollectors[name];

        public async Task SendAllAsync()
        {
            // Function parameters are resolved now, during Build. Unlike the single-event
            // SendAsync, exceptions from Build or PublishAllAsync are not caught here.
            var list = eventCollectors.Select(c => c.Value.Build()).ToList();
            // An empty group publishes nothing.
            if (list.Count <= 0) 
                return;
            await analyticEventPublisher.PublishAllAsync(list);
        }
    
    }
}
