/*
 * Speed-sensor manufacturer page, reading byte 1 as a manufacturer id and bytes 2–3 as a serial
 * number.
 */
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Speed
{
    public class SpeedManufacturerPageValue : BaseSpeedPageValue
    {
        public ManufacturerId RawManufacturerId { get; }
        public ushort SerialNumber { get; }

        /// <summary>
        /// The text is derived from the raw id on each read.
        /// </summary>
        public string Manufacturer => this.RawManufacturerId.ManufacturerToString();

        public SpeedManufacturerPageValue(byte[] data) : base(data)
        {
            this.RawManufacturerId = (ManufacturerId)data[1];
            this.SerialNumber = BitConvertHelper.ToUInt16(data, 2);
        }
    }
}
