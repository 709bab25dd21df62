/*
 * Builds and sends a "low_memory" analytic event with device details and Unity memory figures.
 * WithCollectedData fills the parameters and SendAsync sends them. Sending happens only if
 * collection got at least the device id and allocated memory. Each send also carries a running
 * send count.
 */
using System;
using NLog;
using PeldaRia.Logging;
using UnityEngine;
using UnityEngine.Profiling;

namespace Sydenor.Backend.AnalyticsNew.Basic
{
    public class BasicLowMemoryEventDataCollector : ILowMemoryEventDataCollector
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IAnalyticEventDataCollector eventDataCollector;

        private int counter;

        public BasicLowMemoryEventDataCollector(IAnalyticEventManager analyticEventManager)
        {
            // Throws if the manager is null or returns no collector.
            eventDataCollector = analyticEventManager?.CreateEventDataCollector("low_memory") ?? throw new ArgumentNullException(nameof(analyticEventManager));
            counter = 0;
        }

        public ILowMemoryEventDataCollector WithCollectedData()
        {
            // Any failure while reading device or profiler data is logged and swallowed; this
            // returns the instance either way, so chaining continues.
            try
            {
                eventDataCollector
                                  .WithParameterValue("device_model", SystemInfo.deviceModel)
                                  .WithParameterValue("device_name", SystemInfo.deviceName)
                                  .WithParameterValue("device_unique_id", SystemInfo.deviceUniqueIdentifier)
                                  .WithParameterValue("reserved", Profiler.GetTotalReservedMemoryLong())
                                  .WithParameterValue("allocated", Profiler.GetTotalAllocatedMemoryLong())
                                  .WithParameterValue("mono", Profiler.GetMonoUsedSizeLong())
                                  .WithParameterValue("device_session_time", Time.realtimeSinceStartup);
            }
            catch (Exception e)
            {
                Log.Warn(e,"Data for low memory event cannot be collected");
            }
            
            return this;
        }

        public async System.Threading.Tasks.Task SendAsync()
        {
            // Skips sending when collection failed or was never called. Example: an exception
            // while reading the device id leaves it unset, so nothing is sent.
            if(eventDataCollector.ContainsAndHasValue("device_unique_id") && 
               eventDataCollector.ContainsAndHasValue("allocated"))
            {
                // Counts sends made by this instance, starting at 1.
                eventDataCollector.WithParameterValue("device_session_count", ++counter);
                await eventDataCollector.SendAsync().ConfigureAwait(false);
            }
        }
    }
}
