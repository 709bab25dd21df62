/*
 * Routes a raw ANT+ page to the decoder for the device type of its channel. Heart rate, fitness
 * equipment and speed pages go to their own factories, and speed-and-cadence pages always build
 * one page value. Bike power and cadence pages are chosen here by the page number in byte 0. The
 * length check runs first, so the helpers here can read byte 0 without checking again.
 */
using System;
using Sydenor.Backend.Device.Ant.BikePower;
using Sydenor.Backend.Device.Ant.BikePower.Ctf;
using Sydenor.Backend.Device.Ant.Cadence;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Ant.Speed;
using Sydenor.Backend.Device.Ant.SpeedAndCadence;

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// Decodes one 8-byte ANT+ page by the device type of the channel it came from.
    /// </summary>
    public static class AntPlusPageFactory
    {
        /// <summary>
        /// Null for pages of a known profile that the app does not read. Data shorter than a page,
        /// unknown pages of the heart rate and speed profiles, and unknown device types throw an
        /// ArgumentException.
        /// </summary>
        public static BasePageValue ParsePage(AntDeviceType deviceType, byte[] data)
        {
            // Null and short arrays both fail here, and the message reports 0 for null. Longer
            // arrays pass and are handed on whole.
            if (data == null || data.Length < 8)
            {
                throw new ArgumentException($"An ANT+ page has 8 bytes, got {data?.Length ?? 0}", nameof(data));
            }

            switch (deviceType)
            {
                case AntDeviceType.HeartRate:
                    return HeartRatePageFactory.ParsePage(data);
                case AntDeviceType.FitnessEquipment:
                    return FePageFactory.ParsePage(data);
                case AntDeviceType.SpeedOnly:
                    return SpeedPageFactory.ParsePage(data);
                case AntDeviceType.SpeedAndCadence:
                    // This type is not switched on page number: the SpeedAndCadencePageValue
                    // constructor receives every page.
                    return new SpeedAndCadencePageValue(data);
                case AntDeviceType.BikePower:
                    return ParseBikePowerPage(data);
                case AntDeviceType.CadenceOnly:
                    return ParseCadencePage(data);
                default:
                    // ArgumentOutOfRangeException derives from ArgumentException, so callers that
                    // catch the latter also catch this.
                    throw new ArgumentOutOfRangeException(nameof(deviceType), $"Unknown ANT+ device type: {deviceType}");
            }
        }

        private static BasePageValue ParseBikePowerPage(byte[] data)
        {
            // Bike power mixes profile pages with the common manufacturer (0x50) and product
            // (0x51) pages, which are tagged with BikePower as their device type.
            switch (data[0])
            {
                case (byte) BikePowerPage.PowerOnlyMainDataPage0X10:
                    return new PowerOnlyMainDataPageValue(data);
                case (byte) BikePowerPage.WheelTorqueMainDataPage0X11:
                    return new WheelTorqueMainDataPageValue(data);
                case (byte) BikePowerPage.CrankTorqueMainDataPage0X12:
                    return new CrankTorqueMainDataPageValue(data);
                case (byte) BikePowerPage.CtfMainDataPage0X20:
                    return new CtfMainDataPageValue(data);
                case (byte) AntPlusCommonPage.ManufacturerIdentification0X50:
                    return new ManufacturerIdentificationPageValue(AntDeviceType.BikePower, data);
                case (byte) AntPlusCommonPage.ProductInformation0X51:
                    return new ProductInformationPageValue(AntDeviceType.BikePower, data);
                default:
                    // Any other page number gives null rather than an exception.
                    return null;
            }
        }

        private static BasePageValue ParseCadencePage(byte[] data)
        {
            // Byte 0 is mapped to a CadencePage through ParsePageType before the switch compares
            // it.
            switch (BaseCadencePageValue.ParsePageType(data[0]))
            {
                case CadencePage.ManufacturerInfo0X02:
                    return new CadenceManufacturerPageValue(data);
                case CadencePage.ProductInfo0X03:
                    return new CadenceProductInfoPageValue(data);
                default:
                    return null;
            }
        }
    }
}
