using PeldaRia.Utils;
using Sydenor.Backend.Device.Ant;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Common page 0x50: hardware revision in byte 3, manufacturer id in bytes 4-5 and model number
    /// in bytes 6-7, little-endian.
    /// </summary>
    public class ManufacturerIdentificationPageValue : BaseAntPlusPageValue
    {
        public ManufacturerIdentificationPageValue(AntDeviceType deviceType, byte[] data) : base(deviceType, data)
        {
            CheckPage(AntPlusCommonPage.ManufacturerIdentification0X50);
            RawHwRevision = data[3];
            RawManufacturerId = (ManufacturerId) BitConvertHelper.ToUInt16(data, 4);
            RawModelNumber = BitConvertHelper.ToUInt16(data, 6);
        }

        public byte RawHwRevision { get; }

        public ManufacturerId RawManufacturerId { get; }

        public ushort RawModelNumber { get; }
    }
}
