/*
 * Builds and sends the analytic events for sensor scanning and connecting. Each CreateAndSend
 * method asks the event manager for a collector named by an event constant, attaches parameters
 * under the key constants and returns the collector's send task. ScanStarted and ConnectionStarted
 * record the clock time that later events measure their duration from. The connection start is
 * shared by the connection, connection-failed and auto-connection events. The start times are
 * never cleared, so an event sent without a new Started call measures from the earlier start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Analytics
{
    /// <summary>
    /// Sends the sensor events through the analytic event manager, each as one event with its
    /// parameters; durations are seconds since the matching Started call.
    /// </summary>
    [UsedImplicitly]
    public class SensorAnalyticsManager : ISensorAnalyticsManager
    {
        public const string SensorScanEvent = "sensor_scan";
        public const string SensorConnectionEvent = "sensor_connection";
        public const string SensorConnectionFailedEvent = "sensor_connection_failed";
        public const string SensorAutoConnectionEvent = "sensor_auto_connection";

        public const string Devices = "devices";
        public const string DevicesCount = "devices_count";
        public const string Interfaces = "connection_interfaces";
        public const string SourceType = "source_type";
        public const string Interface = "connection_interface";
        public const string DeviceName = "device_name";
        public const string UserCancelled = "user_cancelled";
        public const string Duration = "duration";

        private readonly IAnalyticEventManager analyticEventManager;
        private readonly IClock clock;

        /// <summary>
        /// These stay null until the matching Started call, and SecondsSince then reports 0.
        /// </summary>
        private TimeSpan? scanStartedAt;
        private TimeSpan? connectionStartedAt;

        public SensorAnalyticsManager(IAnalyticEventManager analyticEventManager, IClock clock)
        {
            this.analyticEventManager = analyticEventManager ?? throw new ArgumentNullException(nameof(analyticEventManager));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        public void ScanStarted()
        {
            scanStartedAt = clock.Now;
        }

        public void ConnectionStarted()
        {
            connectionStartedAt = clock.Now;
        }

        public Task CreateAndSendSensorScanAsync(IEnumerable<DeviceInfo> devices, IEnumerable<ConnectionInterface> interfaces)
        {
            // A null device sequence is treated as empty, which gives an empty name list and a
            // count of 0.
            var list = devices?.ToList() ?? new List<DeviceInfo>();
            var collector = analyticEventManager.CreateEventDataCollector(SensorScanEvent);
            // Device names are joined with commas, so two devices named A and B give "A,B".
            collector.WithParameterValue(Devices, string.Join(",", list.Select(d => d.Name)))
                     .WithParameterValue(DevicesCount, list.Count)
                     .WithParameterValue(Interfaces, JoinInterfaces(interfaces))
                     .WithParameterValue(Duration, SecondsSince(scanStartedAt));
            return collector.SendAsync();
        }

        public Task CreateAndSendSensorConnectionAsync(DeviceSourceType sourceType, ConnectionInterface connectionInterface, string deviceName)
        {
            var collector = CreateConnectionCollector(SensorConnectionEvent, sourceType, connectionInterface, deviceName);
            return collector.SendAsync();
        }

        public Task CreateAndSendSensorConnectionFailedAsync(DeviceSourceType sourceType, ConnectionInterface connectionInterface, string deviceName, bool userCancelled)
        {
            var collector = CreateConnectionCollector(SensorConnectionFailedEvent, sourceType, connectionInterface, deviceName);
            // The user_cancelled flag is added on top of the shared connection parameters.
            collector.WithParameterValue(UserCancelled, userCancelled);
            return collector.SendAsync();
        }

        public Task CreateAndSendAutoConnectionAsync(BaseDeviceSet deviceSet, IEnumerable<ConnectionInterface> interfaces, bool userCancelled)
        {
            // A null set and null SourceDevices both give an empty list.
            var devices = deviceSet?.SourceDevices?.ToList() ?? new List<BaseDevice>();
            var collector = analyticEventManager.CreateEventDataCollector(SensorAutoConnectionEvent);
            collector.WithParameterValue(Devices, string.Join(",", devices.Select(d => d.Name)))
                     .WithParameterValue(DevicesCount, devices.Count)
                     .WithParameterValue(Interfaces, JoinInterfaces(interfaces))
                     .WithParameterValue(UserCancelled, userCancelled)
                     .WithParameterValue(Duration, SecondsSince(connectionStartedAt));
            return collector.SendAsync();
        }

        private IAnalyticEventDataCollector CreateConnectionCollector(string eventName, DeviceSourceType sourceType, ConnectionInterface connectionInterface, string deviceName)
        {
            var collector = analyticEventManager.CreateEventDataCollector(eventName);
            // sourceType is sent as its enum name, and a null device name is sent as an empty
            // string.
            collector.WithParameterValue(SourceType, sourceType.ToString())
                     .WithParameterValue(Interface, connectionInterface.ToAnalyticsValue())
                     .WithParameterValue(DeviceName, deviceName ?? string.Empty)
                     .WithParameterValue(Duration, SecondsSince(connectionStartedAt));
            return collector;
        }

        private static string JoinInterfaces(IEnumerable<ConnectionInterface> interfaces)
        {
            // Null gives an empty string. Otherwise each interface's analytics value is joined
            // with commas.
            return interfaces == null ? string.Empty : string.Join(",", interfaces.Select(i => i.ToAnalyticsValue()));
        }

        private double SecondsSince(TimeSpan? start)
        {
            // Example: a start at 10 s of clock time and now at 12.5 s give 2.5. Without a start
            // the result is 0.
            return start.HasValue ? (clock.Now - start.Value).TotalSeconds : 0;
        }
    }
}
