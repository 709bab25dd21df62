/*
 * Produces a uint event id on each call.
 */
namespace Sydenor.Backend.AnalyticsNew
{
    public interface IAnalyticsEventIdGenerator
    {
        uint GenerateEventId();
    }
}
