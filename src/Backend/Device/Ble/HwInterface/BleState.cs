namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// State of the platform's Bluetooth radio.
    /// </summary>
    public enum BleState
    {
        Unknown,
        Unavailable,
        Off,
        On
    }
}
