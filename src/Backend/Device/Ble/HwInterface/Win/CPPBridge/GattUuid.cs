using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge
{
    /// <summary>
    /// A GATT UUID as the Windows BLE bridge passes it: either a 16-bit assigned number or a full
    /// 128-bit UUID.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct GattUuid
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsShortUuid;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 ShortUuid;
        public Guid LongUuid;
    }

    internal static class GattUuidExtension
    {
        /// <summary>
        /// The full UUID: a 16-bit number is placed into the Bluetooth base UUID
        /// 0000xxxx-0000-1000-8000-00805F9B34FB.
        /// </summary>
        public static Guid WclGuidToNormalizedGuid(this GattUuid uuid)
        {
            if (!uuid.IsShortUuid)
            {
                return uuid.LongUuid;
            }

            return Guid.Parse(WclAlertableWait.GuidTemplate.Replace("XXXX", uuid.ShortUuid.ToString("X4", CultureInfo.InvariantCulture)));
        }
    }
}
