/*
 * Fans each publish call out to every inner publisher, runs the calls concurrently and reports
 * true only when every inner call returned true. Dispose disposes the inner publishers in order.
 * The try wraps the whole loop, so an exception from one publisher stops disposal of the rest and
 * is logged as a warning instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew.Model;
using PeldaRia.Logging;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public class AggregatedAnalyticEventsPublisher : IAnalyticEventPublisher
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private readonly IEnumerable<IAnalyticEventPublisher> innerPublisher;

        public AggregatedAnalyticEventsPublisher(IEnumerable<IAnalyticEventPublisher> innerPublisher)
        {
            this.innerPublisher = innerPublisher;
        }

        public async Task<bool> PublishAsync(AnalyticEvent ae)
        {
            // The Select is lazy, so the inner calls start only when Task.WhenAll enumerates the
            // sequence.
            return await WhenAllAsync(innerPublisher.Select(p => p.PublishAsync(ae)));
        }

        public async Task<bool> PublishAllAsync(IEnumerable<AnalyticEvent> events)
        {
            return await WhenAllAsync(innerPublisher.Select(p => p.PublishAllAsync(events)));
        }

        public async Task<bool> PublishContainerAsync(AnalyticEventsContainer container)
        {
            return await WhenAllAsync(innerPublisher.Select(p => p.PublishContainerAsync(container)));
        }

        private static async Task<bool> WhenAllAsync(IEnumerable<Task<bool>> sendTasks)
        {
            // A faulted inner task makes this await throw, so the caller gets an exception, not
            // false; with no inner publishers All returns true.
            return (await Task.WhenAll(sendTasks)).All(i => i);
        }

        public void Dispose()
        {
            try
            {
                foreach (var publisher in innerPublisher)
                {
                    publisher.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Analytic event publisher dispose error");
            }
        }
    }
}
