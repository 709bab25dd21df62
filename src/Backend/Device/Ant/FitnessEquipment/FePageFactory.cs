/*
 * Maps byte 0 of a fitness equipment page to its decoder, building the page value for that number.
 * The common manufacturer and product pages are tagged with the FitnessEquipment device type.
 */
namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Decodes a fitness equipment page by its number in byte 0.
    /// </summary>
    public static class FePageFactory
    {
        /// <summary>
        /// Null for pages the app does not read; malformed data of a known page throws
        /// ArgumentException.
        /// </summary>
        public static BaseAntPlusPageValue ParsePage(byte[] data)
        {
            // data[0] is read without a length check here. AntPlusPageFactory ensures eight bytes
            // before it calls this method.
            switch (BaseFePageValue.ParsePageType(data[0]))
            {
                case FePage.GeneralFeDataPage0X10:
                    return new GeneralFeDataPageValue(data);
                case FePage.GeneralSettingsPage0X11:
                    return new GeneralSettingsFePageValue(data);
                case FePage.SpecificStationaryBikePage0X15:
                    return new LegacyStationaryBikeFePageValue(data);
                case FePage.SpecificTrainerBikePage0X19:
                    return new BikeTrainerFePageValue(data);
                case FePage.SpecificTrainerTorquePage0X1A:
                    return new TrainerTorqueFePageValue(data);
                case FePage.FeCapabilitiesPage0X36:
                    return new FeCapabilitiesPageValue(data);
                case FePage.CommandStatusPage0X47:
                    return new CommandStatusFePageValue(data);
                case FePage.ManufacturerIdentificationPage0X50:
                    return new ManufacturerIdentificationPageValue(AntDeviceType.FitnessEquipment, data);
                case FePage.ProductInformationPage0X51:
                    return new ProductInformationPageValue(AntDeviceType.FitnessEquipment, data);
                // The control pages 0x31 to 0x33 and 0x37 are named in FePage but have no case
                // here, so like unknown numbers they give null.
                default:
                    return null;
            }
        }
    }
}
