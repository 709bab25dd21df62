/*
 * Base for analytics senders that build one named event. The constructor stores the event manager
 * and the name, then asks the manager for a data collector for that name; subclasses fill the
 * collector and implement Send.
 */
namespace Sydenor.Backend.AnalyticsNew
{
    using System;
    using System.Threading.Tasks;
    using AnalyticsNew;

    public abstract class SimpleAnalyticsBase : EventAggregatorSubscriber, ISimpleAnalyticsBase
    {
        protected readonly string eventName;

        protected readonly IAnalyticEventManager analyticEventManager;

        protected IAnalyticEventDataCollector eventDataCollector;

        public abstract Task Send();

        protected void CreateCollector()
        {
            // Throws ArgumentNullException if the manager is null or returns no collector. It
            // reads both fields, so the constructor must assign them before calling it.
            eventDataCollector = analyticEventManager?.CreateEventDataCollector(eventName) ?? throw new ArgumentNullException(nameof(analyticEventManager));
        }

        public SimpleAnalyticsBase(IAnalyticEventManager analyticEventManager, string eventName) : base(null, true)
        {
            this.analyticEventManager = analyticEventManager;
            this.eventName = eventName;
            CreateCollector();
        }
    }
}
