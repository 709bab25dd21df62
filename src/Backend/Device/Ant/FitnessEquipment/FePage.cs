/*
 * Names FE-C pages by the value found in byte 0 of a page. The enum is backed by byte, so a page
 * byte casts straight to it, and a value not listed here stays an unnamed number after the cast.
 */
namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Page numbers of the ANT+ fitness equipment (FE-C) profile.
    /// </summary>
    public enum FePage : byte
    {
        GeneralFeDataPage0X10 = 0x10,
        GeneralSettingsPage0X11 = 0x11,
        SpecificStationaryBikePage0X15 = 0x15,
        SpecificTrainerBikePage0X19 = 0x19,
        SpecificTrainerTorquePage0X1A = 0x1A,
        TargetPowerControlPage0X31 = 0x31,
        WindResistanceControlPage0X32 = 0x32,
        TrackResistanceControlPage0X33 = 0x33,
        FeCapabilitiesPage0X36 = 0x36,
        SetUserConfigurationPage0X37 = 0x37,
        CommandStatusPage0X47 = 0x47,
        ManufacturerIdentificationPage0X50 = 0x50,
        ProductInformationPage0X51 = 0x51
    }
}
