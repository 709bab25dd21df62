namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Connection state of one device. Released is final: the device is no longer used.
    /// </summary>
    public enum DeviceConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,
        Failed,
        TimedOut,
        Released
    }
}
