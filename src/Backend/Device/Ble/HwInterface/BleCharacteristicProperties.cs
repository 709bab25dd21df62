/*
 * Combinable bits for a characteristic's properties, one bit each from Broadcast (0x01) to
 * ExtendedProperties (0x80), so all of them fit in one byte.
 */
using System;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    [Flags]
    public enum BleCharacteristicProperties
    {
        None = 0x00,
        Broadcast = 0x01,
        Read = 0x02,
        WriteWithoutResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20,
        SignedWrites = 0x40,
        ExtendedProperties = 0x80
    }
}
