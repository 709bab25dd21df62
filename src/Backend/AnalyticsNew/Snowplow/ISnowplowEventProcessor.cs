/*
 * Converts an AnalyticEvent into a Snowplow IEvent.
 */
using Sydenor.Backend.AnalyticsNew.Model;
using SnowplowTracker.Events;

namespace Sydenor.Backend.AnalyticsNew.Snowplow
{
    public interface ISnowplowEventProcessor
    {
        IEvent Process(AnalyticEvent ae);
    }
}
