/*
 * Accumulates the parameters of one device scan analytics event and sends it. The constructor
 * records the current clock time and creates a collector for the event. Each fluent With method
 * adds parameters to that collector and returns the same instance, so calls chain, and SendAsync
 * sends whatever has been gathered. Failed attempts are kept as a running total across calls. Time
 * spent is measured from construction to the WithTimeSpent call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.UI.Device;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Scan {
    [UsedImplicitly]
    public class ScanDeviceAnalytics : IScanDeviceAnalytics {

        internal const string EventName = "device_scan_event";

        // parameters list

        internal const string FailedConnectionAttempt = "failed_connection_attempt";
        internal const string DeviceSourceType = "device_source_type";
        internal const string AvailableDevices = "available_devices";
        internal const string AvailableDevicesCount = "available_devices_count";
        internal const string FinalDevice = "final_device";
        internal const string AvailableConnectionInterface = "available_connection_interface";
        internal const string TimeSpent = "time_spent";
        internal const string OriginalDevice = "original_device";

        internal const string AssignedSourceType = "final_assigned_source_type";

        /// <summary>
        /// Holds the clock reading taken at construction; it is the start point that WithTimeSpent
        /// measures from.
        /// </summary>
        private readonly TimeSpan timeSpent;
        private readonly IClock clock;
        private readonly IAnalyticEventDataCollector analyticEventDataCollector;
        
        /// <summary>
        /// Running total that is kept outside the collector, so repeated calls add up.
        /// </summary>
        private int failedAttemptCounter;

        public ScanDeviceAnalytics(IAnalyticEventManager analyticEventManager, IClock clock) {
            if (analyticEventManager == null)
                throw new ArgumentNullException(nameof(analyticEventManager));
            
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));

            timeSpent = clock.Now;

            analyticEventDataCollector = analyticEventManager.CreateEventDataCollector(EventName);
        }

        /// <summary>
        /// Joins the names with commas, so two devices named A and B give "A,B" with a count of 2.
        /// A null list throws inside Select.
        /// </summary>
        public IScanDeviceAnalytics WithAvailableDevices(List<DeviceInfo> infos) {
            
            var devicesString = string.Join(",", infos.Select(info => info.Name));
            analyticEventDataCollector
                .WithParameterValue(AvailableDevices, devicesString)
                .WithParameterValue(AvailableDevicesCount, infos.Count);
            
            return this;
        }

        /// <summary>
        /// Interfaces equal to None are dropped before joining.
        /// </summary>
        public IScanDeviceAnalytics WithSourceAndInterface(DeviceSourceType sourceType, IEnumerable<ConnectionInterface> deviceInterfaces) {
            
            var connectionInterfacesString = string.Join(",", deviceInterfaces.Where(deviceInterface => deviceInterface != ConnectionInterface.None)
                .Select(deviceInterface => deviceInterface.ToAnalyticsValue()));

            analyticEventDataCollector
                .WithParameterValue(AvailableConnectionInterface, connectionInterfacesString)
                .WithParameterValue(DeviceSourceType, sourceType.ToAnalyticsValue());
            
            return this;
        }

        /// <summary>
        /// Only the first source device's name is reported. A null device, a null source list or no
        /// sources gives an empty string.
        /// </summary>
        public IScanDeviceAnalytics WithFinalDevice(AbstractDevice device, DeviceSourceType assignedType) {
            var originalDeviceInfo = device?.SourceDevices?.FirstOrDefault()?.DeviceInfo;
            
            analyticEventDataCollector.WithParameterValue(FinalDevice, originalDeviceInfo != null ? originalDeviceInfo.Name : String.Empty);
            analyticEventDataCollector.WithParameterValue(AssignedSourceType, assignedType.ToAnalyticsValue());
            
            return this;
        }

        public IScanDeviceAnalytics WithOriginalDevice(AbstractDevice device) {
            var originalDeviceInfo = device?.SourceDevices?.FirstOrDefault()?.DeviceInfo;
            analyticEventDataCollector.WithParameterValue(OriginalDevice, originalDeviceInfo != null ? originalDeviceInfo.Name : String.Empty);
            return this;
        }

        /// <summary>
        /// Adds to the running total and sets the parameter to the new total, so calls with 1 and
        /// then 2 report 3.
        /// </summary>
        public IScanDeviceAnalytics WithFailedAttempts(int failedAttempts = 1) {
            failedAttemptCounter += failedAttempts;

            analyticEventDataCollector.WithParameterValue(FailedConnectionAttempt, failedAttemptCounter);
            
            return this;
        }

        /// <summary>
        /// Elapsed seconds as a double, e.g. 12.5, measured at the moment of this call rather than
        /// at send time.
        /// </summary>
        public IScanDeviceAnalytics WithTimeSpent() {
            analyticEventDataCollector.WithParameterValue(TimeSpent, (clock.Now - timeSpent).TotalSeconds);
            return this;
        }
        
        public async Task SendAsync() {
            
            // Sends nothing when the collector reports no custom parameters.
            if (!analyticEventDataCollector.HasCustomParams)
                return; // nothing to send

            // Gives the event an explicit zero failed-attempt count when no failure was recorded.
            if (failedAttemptCounter == 0) {
                analyticEventDataCollector.WithParameterValue(FailedConnectionAttempt, failedAttemptCounter);
            }
            
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            await analyticEventDataCollector.SendAsync().ConfigureAwait(false);
        }
    }
}
