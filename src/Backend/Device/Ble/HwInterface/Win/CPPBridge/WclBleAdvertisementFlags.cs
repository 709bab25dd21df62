/*
 * Five single-bit advertisement flags, 0x01 to 0x10, which can be combined.
 */
using System;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge
{
    [Flags]
    internal enum WclBleAdvertisementFlags
    {
        LimitedDiscoverableMode = 0x01,
        GeneralDiscoverableMode = 0x02,
        ClassicNotSupported = 0x04,
        DualModeControllerCapable = 0x08,
        DualModeHostCapable = 0x10
    }
}
