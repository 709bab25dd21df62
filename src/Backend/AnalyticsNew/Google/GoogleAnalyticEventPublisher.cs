/*
 * Sends analytic events to the configured service URL as one JSON container per request. Single
 * events and event lists are first filtered, dropping nulls and any name in the Snowplow exclusive
 * list, then wrapped in a new container from the factory and passed to PublishContainerAsync. That
 * method serializes the container, logs it under a locally generated id and posts it with an
 * exponential-delay retry policy. It returns true when nothing is left to send or the send
 * completed, and false when the send threw. Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using fastJSON;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.AnalyticsNew.Snowplow;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using NLog;

namespace Sydenor.Backend.AnalyticsNew.Google
{
    [UsedImplicitly]
    public class GoogleAnalyticEventPublisher : IAnalyticEventPublisher
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static readonly ILogger AnalyticsLog = SydenorLogger.GetLogger("Analytics");

        private readonly HttpRequestManager requestManager;
        private readonly IAnalyticEventsContainerFactory analyticEventsContainerFactory;
        private readonly IAnalyticConfig analyticConfig;
        private readonly IAnalyticsEventIdGenerator analyticsEventIdGenerator;
        private readonly JSONParameters jsonParams;
        private readonly HashSet<string> eventFilter;

        public GoogleAnalyticEventPublisher(HttpRequestManager requestManager, IAnalyticEventsContainerFactory analyticEventsContainerFactory,
                                            IAnalyticConfig analyticConfig, IAnalyticsEventIdGenerator analyticsEventIdGenerator)
        {
            this.analyticConfig = analyticConfig;
            this.requestManager = requestManager;
            this.analyticEventsContainerFactory = analyticEventsContainerFactory;
            this.analyticsEventIdGenerator = analyticsEventIdGenerator;
            // Changes go to a copy of the global fastJSON parameters. Read-only properties are
            // written, and members marked GoogleAnalyticsIgnoreProperties (such as
            // AnalyticEvent.Version) are left out of the JSON.
            jsonParams = JSON.Parameters.MakeCopy(param =>
            {
                param.ShowReadOnlyProperties = true;
                param.IgnoreAttributes.Add(typeof(GoogleAnalyticsIgnorePropertiesAttribute));
            });
            // Events named in this set are never sent by this publisher; CanProcess checks it.
            eventFilter = new HashSet<string>(AnalyticConstants.SnowplowEvents.ExclusiveEvents);
            if (AnalyticsLog.IsDebugEnabled)
            {
                AnalyticsLog.Debug("Google Analytics: ignored events: {List}", string.Join(", ", eventFilter));
            }
        }
        
        public async Task<bool> PublishAsync(AnalyticEvent ae)
        {
            // A null or excluded event is reported as success without any request being made.
            if (!CanProcess(ae)) return true;
            var container = analyticEventsContainerFactory.Create();
            container.Events.Add(ae);
            return await PublishContainerAsync(container);
        }

        public async Task<bool> PublishAllAsync(IEnumerable<AnalyticEvent> events)
        {
            var processedEvents = Process(events);
            // If every event was filtered out, no container is built and the result is true.
            if (processedEvents.Count == 0) return true;
            var container = analyticEventsContainerFactory.Create();
            container.Events.AddRange(processedEvents);
            return await PublishContainerAsync(container);
        }

        public async Task<bool> PublishContainerAsync(AnalyticEventsContainer container)
        {
            // The id only ties the log lines of one send together; {0:D5} pads it, so 42 is logged
            // as 00042.
            var eventLocalId = analyticsEventIdGenerator.GenerateEventId();

            // Serialization runs before the count check, so an empty container is still serialized
            // before the early return below.
            var contentJson = analyticConfig.ForceNiceJson
                ? JSON.ToNiceJSON(container, jsonParams)
                : JSON.ToJSON(container, jsonParams);
            
            if (container.Events.Count > 1)
            {
                LogDebug("Sending analytic with ID: {0:D5} as group of {1}.", eventLocalId, container.Events.Count);
                AnalyticsLog.Info("Sending: {0:D5} as group of {1} events", eventLocalId, container.Events.Count);
            }
            else if (container.Events.Count == 1)
            {
                var singleEvent = container.Events.First();
                LogDebug("Sending analytic event {0} with ID: {1}", singleEvent.Name, eventLocalId);
                AnalyticsLog.Info("Sending: {0:D5} as {1}", eventLocalId, singleEvent);
            }
            else
            {
                // An empty container counts as sent and makes no request.
                Log.Info("No analytic event to send in the container.");
                return true;
            }
            AnalyticsLog.Debug("Content: {0:D5}\n{1}", eventLocalId, contentJson);

            try
            {
                // A new retry policy and operation are built for each send, and the request is
                // queued on QueueId.ServiceRequests. The returned response is not inspected, so
                // reaching the next line counts as success.
                await new GoogleAnalyticApiOperation(contentJson, analyticConfig.AnalyticServiceUrl, 
                    new RetryHttpRequestAsyncPolicy.Builder().WithExponentialDelay(3, 2).Build())
                    .SendAsync(requestManager, QueueId.ServiceRequests).ConfigureAwait(false);
                AnalyticsLog.Info("Sent: {0:D5}", eventLocalId);
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including one after the retries, is logged by its message only
                // and becomes false; the container is not kept here.
                LogDebug("Analytic event with id: {0} was not sent, cause: error: {1}", eventLocalId, e.Message);
                AnalyticsLog.Warn("Failed: {0:D5}, error: {1}", eventLocalId, e.Message);
                return false;
            }
        }

        private void LogDebug(string message, params object[] args)
        {
            if(Log.IsDebugEnabled) Log.Debug(message, args);
        }

        private bool CanProcess(AnalyticEvent ae)
        {
            return ae != null && !eventFilter.Contains(ae.Name);
        }

        /// <summary>
        /// ToList enumerates the source once, so the count check and AddRange see the same filtered
        /// list.
        /// </summary>
        private IReadOnlyCollection<AnalyticEvent> Process(IEnumerable<AnalyticEvent> aes)
        {
            return aes.Where(CanProcess).ToList();
        }

        public void Dispose()
        {
        }
    }
}
