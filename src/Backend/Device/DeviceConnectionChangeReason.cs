namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Why the connection state of a device shown in the scan list changed.
    /// </summary>
    public enum DeviceConnectionChangeReason
    {
        Connecting,
        Connected,
        Canceled,
        Failed
    }
}
