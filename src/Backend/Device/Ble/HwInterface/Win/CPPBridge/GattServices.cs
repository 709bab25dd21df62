/*
 * Native list of services: a one-byte Count, then 255 GattService slots marshaled inline within
 * the struct. A byte's range of 0 to 255 lets Count cover them all.
 */
using System;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    internal struct GattServices
    {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public Byte Count;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 255)]
        public GattService[] Services;
    }
}
