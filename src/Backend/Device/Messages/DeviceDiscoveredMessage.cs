/*
 * Message announcing a discovered device. A null info throws ArgumentNullException, so DeviceInfo
 * is never null for receivers.
 */
using System;

namespace Sydenor.Backend.Device.Messages {
    public class DeviceDiscoveredMessage {
        public DeviceDiscoveredMessage(DeviceInfo deviceInfo) {
            DeviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo),
                                           "Device info can not be null for DeviceDiscoveredMessage constructor");
        }

        public DeviceInfo DeviceInfo { get; }
    }
}
