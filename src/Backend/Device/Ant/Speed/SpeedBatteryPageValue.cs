/*
 * Speed-sensor battery page, decoding a battery status from bytes 2 and 3 on top of the base
 * revolution data.
 */
using Sydenor.Backend.Device.Ant.Common;

namespace Sydenor.Backend.Device.Ant.Speed
{
    public class SpeedBatteryPageValue : BaseSpeedPageValue
    {
        public BatteryStatus BatteryStatus { get; }

        public SpeedBatteryPageValue(byte[] data) : base(data)
        {
            this.BatteryStatus = new BatteryStatus(null, data[2], data[3]);
        }
    }
}
