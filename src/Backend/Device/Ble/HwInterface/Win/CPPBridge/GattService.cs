/*
 * Native service record: a UUID followed by a 16-bit handle, packed with no padding so it matches
 * the native layout byte for byte.
 */
using System;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    internal struct GattService
    {
        public GattUuid Uuid;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
        public UInt16 Handle;
    }
}
