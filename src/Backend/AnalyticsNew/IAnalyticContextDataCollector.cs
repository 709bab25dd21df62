/*
 * A context builder that adds a parameterless Register call.
 */
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.AnalyticsNew
{
    public interface IAnalyticContextDataCollector : IAnalyticContextBuilder
    {
        void Register();
    }
}
