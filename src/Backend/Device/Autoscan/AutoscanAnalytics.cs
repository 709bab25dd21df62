/*
 * Builds one analytics event per device auto-scan session. StartDeviceScan records the start time,
 * the origin and the available interfaces. AddAvailableDevice, AddFailDevice and SetReceivedPower
 * then gather state keyed by device address. Cancel or Done closes the session through Finished.
 * Finished sends only when a start time exists: it derives elapsed time, scanned names, source
 * types, the final assignment and failures, pushes them all into the one shared collector, sends,
 * and clears the session state. A second Cancel or Done without a new start sends nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Scripts.Utils;
using Sydenor.UI.Device;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Autoscan
{
    [UsedImplicitly]
    [Obsolete("The event: device_autoscan_event is relevant fo GA only. For snowplow, sensor events are in ISensorAnalyticsManager.")]
    public class AutoscanAnalytics : IAutoscanAnalytics
    {
        public const string FinalAssignedSourceType = "final_assigned_source_type";
        public const string FinalAssignedDevices = "final_assigned_device";
        public const string AutoScanAssignedSourceType = "auto_scan_assigned_source_type";
        public const string AvailableConnectionInterface = "available_connection_interface";
        public const string ScannedDevice = "scaned_device";
        public const string FailedConnectedDevices = "failed_connected_devices";
        public const string Successful = "successful";
        public const string ElapsedTime = "elapsed_time";
        public const string CancelledByUser = "cancelled_by_user";
        public const string StartedFrom = "started_from";
        public const string ReceivedPower = "received_power";

        public const string EventName = "device_autoscan_event";

        // Received power values
        public const string ReceivedPowerUnavailable = "unavailable";
        public const string ReceivedPowerZeros = "received-zero";
        public const string ReceivedPowerNonZero = "received-non-zero";

        /// <summary>
        /// Keyed by device address, so a later report for the same address replaces the earlier
        /// DeviceInfo.
        /// </summary>
        private readonly Dictionary<string, DeviceInfo> availableDevices;

        /// <summary>
        /// Holds addresses only; a failure is reported only if the same address is also in
        /// availableDevices with a non-empty name.
        /// </summary>
        private readonly HashSet<string>  failDevices;

        private readonly IClock clock;
        
        private readonly IAnalyticEventDataCollector analyticEventDataCollector;

        /// <summary>
        /// Null means no session is running, and Finished then returns without sending.
        /// </summary>
        private TimeSpan? startedAt;

        /// <summary>
        /// Takes one of the three ReceivedPower* values and starts as unavailable.
        /// </summary>
        private string receivedPower = ReceivedPowerUnavailable;

        public AutoscanAnalytics([NotNull] IAnalyticEventManager analyticEventManager, [NotNull] IClock clock)
        {
            if (analyticEventManager == null)
            {
                throw new ArgumentNullException(nameof(analyticEventManager));
            }

            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            // A single collector is created here and reused by every session of this instance.
            analyticEventDataCollector = analyticEventManager.CreateEventDataCollector(EventName);
            availableDevices = new Dictionary<string, DeviceInfo>();
            failDevices = new HashSet<string>();
        }

        public void StartDeviceScan(AutoscanStartFromType from, IEnumerable<ConnectionInterface> interfaces)
        {
            // The start time is stored before the origin is converted, so an unknown origin still
            // throws after startedAt is set.
            startedAt = clock.Now;
            analyticEventDataCollector.WithParameterValue(StartedFrom, ConvertToEventValue(from));
            // Interfaces are comma-joined, for example two interfaces give "a,b", and an empty
            // sequence gives an empty string.
            var availableInterfaces = string.Join(",", interfaces.Select(i => i.ToAnalyticsValue()));
            analyticEventDataCollector.WithParameterValue(AvailableConnectionInterface, availableInterfaces);
        }

        public void Cancel()
        {
            analyticEventDataCollector.WithParameterValue(CancelledByUser, true);
            // Passing null makes Finished report no final assignment and Successful false.
            Finished(null);
        }

        public void Done(BaseDeviceSet deviceSet)
        {
            analyticEventDataCollector.WithParameterValue(CancelledByUser, false);
            Finished(deviceSet);
        }

        public void AddAvailableDevice(DeviceInfo device)
        {
            // Replace-or-add keeps only the newest info per address.
            if (availableDevices.ContainsKey(device.Address))
            {
                availableDevices[device.Address] = device;
                
            }
            else
            {
                availableDevices.Add(device.Address, device);
            }
        }
       

        public void AddFailDevice(BaseDevice device)
        {
            AddFailDevice(device.DeviceInfo);
        }

        public void AddFailDevice(DeviceInfo device)
        {
            // A duplicate address is ignored, so each failed device appears once.
            if (!failDevices.Contains(device.Address))
            {
                failDevices.Add(device.Address);
            }
        }

        public void SetReceivedPower(double watts)
        {
            // Non-zero is sticky, and NaN, infinite or negative readings are ignored. For example,
            // 0 then 5 gives received-non-zero, but 5 then 0 stays received-non-zero.
            if (receivedPower == ReceivedPowerNonZero ||
                double.IsNaN(watts) ||
                double.IsInfinity(watts) ||
                watts < 0)
            {
                return;
            }

            receivedPower = watts > 0 ? ReceivedPowerNonZero : ReceivedPowerZeros;
        }

        private void Finished(BaseDeviceSet deviceSet)
        {
            if (!startedAt.HasValue)
            {
                return;
            }
            // Both timestamps come from the same injected clock.
            TimeSpan elapsedTime = clock.Now - startedAt.Value; 

            analyticEventDataCollector.WithParameterValue(ElapsedTime, elapsedTime.TotalSeconds);

            // Intersects the failed addresses with the named available devices, keeping the
            // address-to-info pairs so assigned devices can be removed later.
            var failedToConnectDevices = availableDevices.Where(d => failDevices.Contains(d.Key) && !string.IsNullOrEmpty(d.Value.Name)).ToDictionary(p => p.Key, p => p.Value);

            var scannedDevices = string.Join(",", availableDevices.Values.Where(d => !string.IsNullOrEmpty(d.Name)).Select(d => d.Name));
            analyticEventDataCollector.WithParameterValue(ScannedDevice, scannedDevices);

            // Distinct types across all available devices, so two devices supporting the same type
            // yield one entry.
            var availableSourceTypes = GetAvailableSourceTypes();
            analyticEventDataCollector.WithParameterValue(AutoScanAssignedSourceType, string.Join(",", availableSourceTypes));

            if (deviceSet == null)
            {
                analyticEventDataCollector.WithParameterValue(FinalAssignedSourceType, string.Empty);
                analyticEventDataCollector.WithParameterValue(FinalAssignedDevices, string.Empty);
                analyticEventDataCollector.WithParameterValue(Successful, false);
            }
            else
            {
                // ORs together every source type any assigned device serves, starting from None.
                var type = deviceSet.SourceDevices.Aggregate(DeviceSourceType.None, (type, device) => type | deviceSet.GetSourceTypesDeviceIsAssignedTo(device));
                analyticEventDataCollector.WithParameterValue(FinalAssignedSourceType, 
                    string.Join(",", type.GetFlags().Select(e => e.ToAnalyticsValue())));
                analyticEventDataCollector.WithParameterValue(FinalAssignedDevices, 
                    string.Join(",", deviceSet.SourceDevices.Select(d => d.Name)));
                // The scan counts as successful only when a power or speed-to-power source ended
                // up assigned.
                analyticEventDataCollector.WithParameterValue(Successful, type.HasFlag(DeviceSourceType.CyclingSpeedToPower) || type.HasFlag(DeviceSourceType.CyclingPower));

                // Devices that finished in the set are not reported as failed, even if a
                // connection attempt failed earlier.
                deviceSet.SourceDevices.ForEach(d => failedToConnectDevices.Remove(d.DeviceInfo.Address));
            }

            var failedConnectedDevices = string.Join(",", failedToConnectDevices.Select(kv => kv.Value.Name));
            analyticEventDataCollector.WithParameterValue(FailedConnectedDevices, failedConnectedDevices);

            analyticEventDataCollector.WithParameterValue(ReceivedPower, receivedPower);

            // The send is started and not awaited, so Reset runs right away.
            analyticEventDataCollector.SendAsync().SafeAsyncCall();

            // Clearing after the send means the next StartDeviceScan begins with empty device
            // collections.
            Reset();
        }

        private IEnumerable<string> GetAvailableSourceTypes()
        {
            return availableDevices.Values.SelectMany(d => d.SupportedSourceTypes.GetFlags()).Select(t => t.ToAnalyticsValue()).Distinct().ToList();
        }

        private void Reset()
        {
            startedAt = null;

            availableDevices.Clear();
            failDevices.Clear();
        }

        private static string ConvertToEventValue(AutoscanStartFromType startedFrom)
        {
            switch (startedFrom)
            {
                case AutoscanStartFromType.Onboarding:
                    return "ONBOARDING";
                case AutoscanStartFromType.ConnectSensor:
                    return "CONNECT-SENSOR";
                case AutoscanStartFromType.StartTraining:
                    return "START-TRAINING";
                case AutoscanStartFromType.TourStartTraining:
                    return "TOUR-START-TRAINING";
                case AutoscanStartFromType.Tutorial:
                    return "TUTORIAL";
                default:
                    // Any origin outside the five listed values throws.
                    throw new ArgumentOutOfRangeException(nameof(startedFrom), startedFrom, null);
            }
        }
    }
}
