/*
 * A base for typed context collectors. The subclass supplies ContextName, the manager injects the
 * basic collector through Init, and Register forwards to that collector.
 */
namespace Sydenor.Backend.AnalyticsNew.Common
{
    public abstract class BaseGenericAnalyticsContextDataCollector : IGenericAnalyticsContextDataCollector
    {
        public abstract string ContextName { get; }

        public IAnalyticContextDataCollector DataCollector { get; private set; }
        
        public virtual void Init(IAnalyticContextDataCollector contextDataCollector)
        {
            DataCollector = contextDataCollector;
        }

        public virtual void Register()
        {
            DataCollector.Register();
        }
    }
}
