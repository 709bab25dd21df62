/*
 * A speed page that adds nothing to the base revolution data.
 */
namespace Sydenor.Backend.Device.Ant.Speed
{
    public class CommonSpeedPageValue : BaseSpeedPageValue
    {
        public CommonSpeedPageValue(byte[] data) : base(data)
        {
        }
    }
}
