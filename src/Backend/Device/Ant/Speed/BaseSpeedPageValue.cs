/*
 * Base for every speed-sensor page. It reads the page number from byte 0 and a revolution time and
 * count from bytes 4–7, and all subclasses inherit this.
 */
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Speed
{
    public abstract class BaseSpeedPageValue : BasePageValue
    {
        public static SpeedPage ParsePageType(byte b)
        {
            // Clears the top bit, so for example 0x82 and 0x02 both give page 2.
            return (SpeedPage)(b & 127);
        }

        public Revolution SpeedRevolution { get; }
        public SpeedPage Page { get; }
        protected BaseSpeedPageValue(byte[] data) : base(AntDeviceType.SpeedOnly, data)
        {
            this.Page = BaseSpeedPageValue.ParsePageType(this.RawData[0]);
            this.SpeedRevolution = new Revolution()
            {
                RawTime = BitConvertHelper.ToUInt16(data, 4),
                Count = BitConvertHelper.ToUInt16(data, 6)
            };
        }

        public override Commands.CommandResponseCode ToDeviceCommandResponseCode()
        {
            return Commands.CommandResponseCode.Success;
        }
    }
}
