/*
 * Chooses the page class for a heart rate payload from its page id in byte 0. Four page ids share
 * CommonHeartRatePage, and each info or status page has its own class, whose constructor checks
 * the page again.
 */
using System;
using NLog.Fluent;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public static class HeartRatePageFactory
    {
        public static BaseHeartRatePageValue ParsePage(byte[] data)
        {
            var page = BaseHeartRatePageValue.ParsePageType(data[0]);
            
            switch (page)
            {
                // These four ids are all read through the same class.
                case HeartRatePage.DefaultDataPage0X00:
                case HeartRatePage.PreviousBeat0X04:
                case HeartRatePage.SwimInterval0X05:
                case HeartRatePage.Capabilities0X06:
                    return new CommonHeartRatePage(data);
                case HeartRatePage.CumulativeOperatingTime0X01:
                    return new HeartRateCumulativePageValue(data);
                case HeartRatePage.ManufacturerInfo0X02:
                    return new HeartRateManufacturerPageValue(data);
                case HeartRatePage.ProductInfo0X03:
                    return new HeartRateProductInfoPageValue(data);
                case HeartRatePage.BatteryStatus0X07:
                    return new HeartRateBatteryPageValue(data);
                default:
                    // Any other page id throws ArgumentOutOfRangeException instead of returning
                    // null.
                    throw new ArgumentOutOfRangeException(nameof(page), $"Unknown page for {AntDeviceType.HeartRate}");
            }
        }
    }
}
