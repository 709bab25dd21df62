/*
 * Speed-sensor product page, passing bytes 1, 2 and 3 to the ProductInfo type shared with the
 * heart-rate pages.
 */
using Sydenor.Backend.Device.Ant.HeartRate;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Speed
{
    public class SpeedProductInfoPageValue : BaseSpeedPageValue
    {
        public ProductInfo ProductInfo { get; }

        public SpeedProductInfoPageValue(byte[] data) : base(data)
        {
            this.ProductInfo = new ProductInfo(data[1],
                data[2],
                data[3]);
        }
    }
}
