/*
 * Message announcing that a device's connection status changed. A null device throws
 * ArgumentNullException, so receivers can use Device without checking.
 */
using System;

namespace Sydenor.Backend.Device.Messages {
    public class DeviceConnectionStatusChangedMessage {
        public DeviceConnectionStatusChangedMessage(BaseDevice device) {
            Device = device ?? throw new ArgumentNullException(nameof(device),
                                 "Device can not be null for DeviceConnectionStatusChangedMessage constructor");
        }

        public BaseDevice Device { get; }
    }
}
