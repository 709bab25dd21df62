/*
 * Adds events by name, reads them back through a string indexer, and sends them all together.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.AnalyticsNew
{
    public interface IGroupAnalyticEventsDataCollector
    {
        IAnalyticEventDataCollector AddEvent(string name);

        IAnalyticEventDataCollector this[string name] { get; }

        Task SendAllAsync();
    }
}
