using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.AnalyticsNew
{
    /// <summary>
    /// Builds an analytic event from its parameters.
    /// </summary>
    public interface IAnalyticEventBuilder : IAnalyticItemBuilder<AnalyticEvent>
    {
    }
}
