/*
 * Wraps an IAnalyticContextDataCollector passed to Init under a context name, exposing it and
 * registering it.
 */
namespace Sydenor.Backend.AnalyticsNew
{
    public interface IGenericAnalyticsContextDataCollector
    {
        string ContextName { get; }
        void Init(IAnalyticContextDataCollector contextDataCollector);
        IAnalyticContextDataCollector DataCollector { get; }
        void Register();
    }
}
