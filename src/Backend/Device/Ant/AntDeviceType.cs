namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// ANT+ device type numbers as carried in the channel id.
    /// </summary>
    public enum AntDeviceType : byte
    {
        Hub = 0x01,
        PowerBeam = 0x0C,
        BikePower = 0x0B,
        RemoteControl = 0x10,
        FitnessEquipment = 0x11,
        HeartRate = 0x78,
        SpeedAndCadence = 0x79,
        CadenceOnly = 0x7A,
        SpeedOnly = 0x7B,
        StrideSpeedAndDistance = 0x7C
    }
}
