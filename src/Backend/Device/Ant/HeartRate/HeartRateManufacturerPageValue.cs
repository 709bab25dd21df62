/*
 * Decodes the heart rate manufacturer page. Byte 1 is the manufacturer id and bytes 2 and 3 are
 * the 16-bit serial number; the manufacturer is also offered in text form.
 */
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public class HeartRateManufacturerPageValue : BaseHeartRatePageValue
    {
        public ManufacturerId RawManufacturerId { get; }
        public ushort SerialNumber { get; }
        
        public HeartRateManufacturerPageValue(byte[] data) : base(data)
        {
            CheckPage(HeartRatePage.ManufacturerInfo0X02);

            RawManufacturerId = (ManufacturerId) data[1];
            SerialNumber = BitConvertHelper.ToUInt16(data, 2);
        }

        public string Manufacturer => RawManufacturerId.ManufacturerToString();
    }
}
