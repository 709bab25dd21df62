/*
 * An event collector that builds its event and publishes it, then optionally resets the event to
 * its initial parameters.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew.Model;
using PeldaRia.Logging;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public sealed class BasicAnalyticEventDataCollector : BasicAnalyticEventBuilder, IAnalyticEventDataCollector
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        private readonly IAnalyticEventPublisher analyticEventPublisher;
        /// <summary>
        /// Off by default, so a collector can be sent again and again with the same parameters.
        /// </summary>
        private bool clearAfterSent;

        public BasicAnalyticEventDataCollector(AnalyticEvent ae, IAnalyticEventPublisher analyticEventPublisher) : base(ae)
        {
            this.analyticEventPublisher = analyticEventPublisher;
            clearAfterSent = false;
        }

        public IAnalyticEventBuilder WithClearAfterSent(bool clear)
        {
            clearAfterSent = clear;
            return this;
        }

        public async Task SendAsync()
        {
            try
            {
                // Because of ConfigureAwait(false), the code after the await, including Clear, may
                // run off the Unity main thread.
                await analyticEventPublisher.PublishAsync(Build()).ConfigureAwait(false);
                // Clear runs only after a successful publish, so a failed send keeps the
                // parameters.
                if (clearAfterSent) Clear();
            }
            catch (Exception e)
            {
                // Errors from Build or from the publisher are logged here and not rethrown, so
                // callers never see them.
                Log.Warn(e, $"Analytic event can not be sent, cause: {e.Message}");
            }
        }
    }
}
