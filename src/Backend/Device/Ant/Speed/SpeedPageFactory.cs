/*
 * Chooses the speed page class from the page number in byte 0, with its top bit masked off.
 */
using System;

namespace Sydenor.Backend.Device.Ant.Speed
{
    public static class SpeedPageFactory
    {
        public static BaseSpeedPageValue ParsePage(byte[] data)
        {
            switch (BaseSpeedPageValue.ParsePageType(data[0]))
            {
                // Pages 0x00, 0x01 and 0x05 are handled alike: only the base revolution fields are
                // decoded for them.
                case SpeedPage.DefaultDataPage0X00:
                case SpeedPage.CumulativeOperatingTime0X01:
                case SpeedPage.MotionAndSpeed0X05:
                    return new CommonSpeedPageValue(data);
                case SpeedPage.ManufacturerInfo0X02:
                    return new SpeedManufacturerPageValue(data);
                case SpeedPage.ProductInfo0X03:
                    return new SpeedProductInfoPageValue(data);
                case SpeedPage.BatteryStatus0X04:
                    return new SpeedBatteryPageValue(data);
                default:
                    // An unknown page throws ArgumentOutOfRangeException, which is a kind of
                    // ArgumentException.
                    throw new ArgumentOutOfRangeException("page",
                        $"Unknown page for {AntDeviceType.SpeedOnly}");
            }
        }
    }
}
