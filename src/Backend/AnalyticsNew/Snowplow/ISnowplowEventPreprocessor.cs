/*
 * Maps one AnalyticEvent to another AnalyticEvent.
 */
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.AnalyticsNew.Snowplow
{
    public interface ISnowplowEventPreprocessor
    {
        AnalyticEvent Process(AnalyticEvent ae);
    }
}
