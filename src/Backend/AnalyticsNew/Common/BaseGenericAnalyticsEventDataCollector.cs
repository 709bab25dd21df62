/*
 * A base for typed event collectors. The subclass supplies EventName, the manager injects the
 * basic collector through Init, and SendAsync forwards to that collector.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public abstract class BaseGenericAnalyticsEventDataCollector : IGenericAnalyticsEventDataCollector
    {
        public abstract string EventName { get; }

        public IAnalyticEventDataCollector DataCollector { get; private set; }

        public virtual void Init(IAnalyticEventDataCollector eventDataCollector)
        {
            DataCollector = eventDataCollector;
        }
        public async Task SendAsync()
        {
            await DataCollector.SendAsync();
        }
    }
}
