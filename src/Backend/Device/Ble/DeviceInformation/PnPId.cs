using System;

namespace Sydenor.Backend.Device.Ble.DeviceInformation
{
    /// <summary>
    /// The PnP ID characteristic: vendor id source in byte 0, then vendor id, product id and
    /// product version as little-endian 16-bit values.
    /// </summary>
    public readonly struct PnPId
    {
        public PnPId(byte[] data)
        {
            if (data == null || data.Length < 7)
            {
                throw new ArgumentException($"PnP ID needs 7 bytes, got {data?.Length ?? 0}", nameof(data));
            }

            VendorIdSource = (VendorIdSource) data[0];
            VendorId = BitConverter.ToUInt16(data, 1);
            ProductId = BitConverter.ToUInt16(data, 3);
            ProductVersion = BitConverter.ToUInt16(data, 5);
        }

        public VendorIdSource VendorIdSource { get; }
        public ushort VendorId { get; }
        public ushort ProductId { get; }
        public ushort ProductVersion { get; }
    }
}
