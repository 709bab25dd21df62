/*
 * Message announcing changed device info. A null info throws ArgumentNullException, so DeviceInfo
 * is never null for receivers.
 */
using System;

namespace Sydenor.Backend.Device.Messages {
    public class DeviceInfoChangedMessage {
        public DeviceInfoChangedMessage(DeviceInfo deviceInfo) {
            DeviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo),
                                           "Device info can not be null for DeviceInfoChangedMessage constructor");
        }

        public DeviceInfo DeviceInfo { get; }
    }
}
