/*
 * A fluent collector whose WithCollectedData returns the same interface before SendAsync.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.AnalyticsNew
{
    public interface ILowMemoryEventDataCollector
    {
        ILowMemoryEventDataCollector WithCollectedData();
        Task SendAsync();
    }
}
