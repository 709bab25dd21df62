/*
 * Decodes a combined speed and cadence page. Bytes 0–3 hold the cadence time and count and bytes
 * 4–7 the speed time and count. No page-number byte is read.
 */
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.SpeedAndCadence
{
    public class SpeedAndCadencePageValue : BasePageValue
    {
        public Revolution CadenceRevolution { get; }
        public Revolution SpeedRevolution { get; }

        /// <summary>
        /// Tagged as SpeedAndCadence for the base page class, and every byte is read as revolution
        /// data.
        /// </summary>
        public SpeedAndCadencePageValue(byte[] data) : base(AntDeviceType.SpeedAndCadence, data)
        {
            this.CadenceRevolution = new Revolution()
            {
                Count = BitConvertHelper.ToUInt16(data, 2),
                RawTime = BitConvertHelper.ToUInt16(data, 0)
            };

            this.SpeedRevolution = new Revolution()
            {
                Count = BitConvertHelper.ToUInt16(data, 6),
                RawTime = BitConvertHelper.ToUInt16(data, 4)
            };
        }

        /// <summary>
        /// Always reports Success, whatever the page holds.
        /// </summary>
        public override Commands.CommandResponseCode ToDeviceCommandResponseCode()
        {
            return Commands.CommandResponseCode.Success;
        }
    }
}
