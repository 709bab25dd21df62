using PeldaRia.Utils;
using Sydenor.Backend.Device.Ant;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Common page 0x51: supplemental software revision in byte 2 (0xFF when absent), main software
    /// revision in byte 3 and the 32-bit serial number in bytes 4-7 (0xFFFFFFFF when absent).
    /// </summary>
    public class ProductInformationPageValue : BaseAntPlusPageValue
    {
        private const uint NoSerialNumber = 0xFFFFFFFF;
        private const byte NoSupplementalRevision = 0xFF;

        public ProductInformationPageValue(AntDeviceType deviceType, byte[] data) : base(deviceType, data)
        {
            CheckPage(AntPlusCommonPage.ProductInformation0X51);

            var supplemental = data[2];
            var main = data[3];
            // The full revision is main * 100 + supplemental, shown as main.supplemental/100.
            SwRevision = supplemental == NoSupplementalRevision
                ? (main / 10.0).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)
                : ((main * 100 + supplemental) / 1000.0).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);

            var serial = BitConvertHelper.ToUInt32(data, 4);
            SerialNumber = serial != NoSerialNumber ? (uint?) serial : null;
        }

        public string SwRevision { get; }

        public uint? SerialNumber { get; }
    }
}
