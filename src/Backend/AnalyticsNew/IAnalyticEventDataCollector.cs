/*
 * An event builder that adds a clear-after-send flag and an async send.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.AnalyticsNew
{
    public interface IAnalyticEventDataCollector : IAnalyticEventBuilder
    {
        /// <summary>
        /// The return type is the plain builder, so SendAsync is not reachable by chaining from
        /// here.
        /// </summary>
        IAnalyticEventBuilder WithClearAfterSent(bool clear);
        Task SendAsync();
    }
}
