using System;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    /// <summary>
    /// Page numbers of the ANT+ bike cadence profile (bits 0-6 of byte 0).
    /// </summary>
    public enum CadencePage : byte
    {
        ManufacturerInfo0X02 = 0x02,
        ProductInfo0X03 = 0x03
    }

    /// <summary>
    /// Base of the cadence sensor pages; throws when byte 0 names another page.
    /// </summary>
    public abstract class BaseCadencePageValue : BasePageValue
    {
        protected BaseCadencePageValue(CadencePage page, byte[] data) : base(AntDeviceType.CadenceOnly, data)
        {
            if (ParsePageType(data[0]) != page)
            {
                throw new ArgumentException($"Mismatching page reader used, page: {ParsePageType(data[0])}, should be: {page}");
            }
        }

        public static CadencePage ParsePageType(byte b) => (CadencePage) (b & 0x7F);

        public override CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
    }

    /// <summary>
    /// Manufacturer page: manufacturer id in byte 1, serial number in bytes 2-3.
    /// </summary>
    public class CadenceManufacturerPageValue : BaseCadencePageValue
    {
        public CadenceManufacturerPageValue(byte[] data) : base(CadencePage.ManufacturerInfo0X02, data)
        {
            RawManufacturerId = (ManufacturerId) data[1];
            SerialNumber = BitConvertHelper.ToUInt16(data, 2);
        }

        public ManufacturerId RawManufacturerId { get; }

        public ushort SerialNumber { get; }
    }

    /// <summary>
    /// Product page: hardware version in byte 1, software version in byte 2, model number in byte 3.
    /// </summary>
    public class CadenceProductInfoPageValue : BaseCadencePageValue
    {
        public CadenceProductInfoPageValue(byte[] data) : base(CadencePage.ProductInfo0X03, data)
        {
            ProductInfo = new ProductInfo(data[1], data[2], data[3]);
        }

        public ProductInfo ProductInfo { get; }
    }
}
