/*
 * Native list of characteristics: a one-byte Count followed by an inline array of exactly 255
 * entries. A byte's range of 0 to 255 lets Count cover every slot.
 */
using System;
using System.Runtime.InteropServices;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct GattCharacteristics
    {
        [MarshalAs(UnmanagedType.U1)]
        public Byte Count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public GattCharacteristic[] Chars;
    }
}
