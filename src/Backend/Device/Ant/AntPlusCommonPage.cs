namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// Page numbers of the ANT+ common pages that any device profile may send.
    /// </summary>
    public enum AntPlusCommonPage : byte
    {
        RequestDataPage0X46 = 0x46,
        CommandStatusResponse0X47 = 0x47,
        ManufacturerIdentification0X50 = 0x50,
        ProductInformation0X51 = 0x51
    }
}
