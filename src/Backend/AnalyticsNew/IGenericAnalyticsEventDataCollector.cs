/*
 * Wraps an IAnalyticEventDataCollector passed to Init under an event name, exposing it and sending
 * it asynchronously.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.AnalyticsNew
{
    public interface IGenericAnalyticsEventDataCollector
    {
        string EventName { get;  }
        void Init(IAnalyticEventDataCollector eventDataCollector);
        IAnalyticEventDataCollector DataCollector { get; }
        Task SendAsync();
    }
}
