/*
 * Message reporting a device found in a wrong state, with a reason that defaults to Unspecified. A
 * null info throws ArgumentNullException.
 */
using System;

namespace Sydenor.Backend.Device.Messages {
    
    public class DeviceInWrongStateMessage {
        public DeviceInWrongStateMessage(DeviceInfo deviceInfo, WrongStateType type = WrongStateType.Unspecified) {
            DeviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
            WrongStateType = type;
        }

        public DeviceInfo DeviceInfo { get; }
        public WrongStateType WrongStateType { get; }
    }
}
