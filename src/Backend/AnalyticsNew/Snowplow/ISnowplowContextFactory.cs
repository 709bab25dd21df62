/*
 * Returns the Snowplow contexts for an event name, and registers contexts or removes them by name.
 */
using System.Collections.Generic;
using Sydenor.Backend.AnalyticsNew.Model;
using SnowplowTracker.Payloads.Contexts;

namespace Sydenor.Backend.AnalyticsNew.Snowplow
{
    public interface ISnowplowContextFactory
    {
        List<IContext> GetCustomContext(string eventName);
        void RegisterContext(AnalyticContext context);
        void UnregisterContext(string contextName);
    }
}
