/*
 * Publishes analytic events one at a time, as a sequence or as a container, each returning a bool,
 * and it is disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.AnalyticsNew
{
    public interface IAnalyticEventPublisher : IDisposable
    {
        Task<bool> PublishAsync(AnalyticEvent ae);
        Task<bool> PublishAllAsync(IEnumerable<AnalyticEvent> events);
        Task<bool> PublishContainerAsync(AnalyticEventsContainer container);
    }
}
