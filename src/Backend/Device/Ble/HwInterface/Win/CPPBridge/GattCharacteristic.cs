/*
 * Mirrors a native GATT characteristic record for marshaling. Sequential layout with Pack = 1
 * keeps the fields in declaration order with no padding, so their order and sizes must match the
 * native side exactly.
 */
using System;
using System.Runtime.InteropServices;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct GattCharacteristic
    {
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 ServiceHandle;
        public GattUuid Uuid;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 Handle;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 ValueHandle;
        /// <summary>
        /// UnmanagedType.Bool marshals each flag as a 4-byte Win32 BOOL rather than one byte, so
        /// the eight flags together take 32 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsBroadcastable;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsReadable;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsWritable;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsWritableWithoutResponse;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsSignedWritable;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsNotifiable;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsIndicatable;
        [MarshalAs(UnmanagedType.Bool)]
        public bool HasExtendedProperties;
    }
}
