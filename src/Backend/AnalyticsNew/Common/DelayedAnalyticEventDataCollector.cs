/*
 * Sends one analytic event after a delay that each SendAsync call extends. Every call queues
 * defaultDelay and awaits the single task wrapped by OnlyOneTask. That task waits out every queued
 * delay, publishes the built event once, and optionally clears it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Utils.Threading;
using PeldaRia.Logging;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public sealed class DelayedAnalyticEventDataCollector : BasicAnalyticEventBuilder, IAnalyticEventDataCollector
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IAnalyticEventPublisher analyticEventPublisher;
        private readonly OnlyOneTask<bool> delayTask;
        private readonly TimeSpan defaultDelay;
        private readonly ConcurrentQueue<TimeSpan> delayedQueue;

        private bool clearAfterSent;

        public DelayedAnalyticEventDataCollector(AnalyticEvent analyticEvent, IAnalyticEventPublisher analyticEventPublisher, TimeSpan delayed) : 
            base(analyticEvent)
        {
            this.analyticEventPublisher = analyticEventPublisher;
            defaultDelay = delayed;
            delayTask = new OnlyOneTask<bool>(SendEventInternal);
            delayedQueue = new ConcurrentQueue<TimeSpan>();
            clearAfterSent = false;
        }

        public IAnalyticEventBuilder WithClearAfterSent(bool clear)
        {
            clearAfterSent = clear;
            return this;
        }

        public async Task SendAsync()
        {
            delayedQueue.Enqueue(defaultDelay);
            await delayTask.GetOrInvokeAsync();
        }

        private async Task<bool> SendEventInternal()
        {
            try
            {
                // The queue is re-checked after each wait, so an entry added while waiting adds
                // another delay. Example: defaultDelay 2 s and a second call 1 s in give a 4 s
                // wait.
                while (delayedQueue.TryDequeue(out var delay))
                {
                    await Task.Delay(delay).ConfigureAwait(false);
                }
                var result = await analyticEventPublisher.PublishAsync(Build()).ConfigureAwait(false);

                if (clearAfterSent)
                {
                    Clear();
                }
                // Drops entries queued during publishing, so they cause no further wait.
                delayedQueue.Clear();
                return result;
            }
            catch (Exception e)
            {
                // Failures are logged and turned into false, so SendAsync never throws from here.
                Log.Warn(e,"Analytic event can not be sent, cause: " + e.Message);
                return false;
            }
        }
    }
}
