namespace Sydenor.Backend.Device
{
    /// <summary>
    /// State of a device adapter. Only an adapter that is On can scan and connect devices; Ready is
    /// the same state under the name the vendor adapters use.
    /// </summary>
    public enum DeviceAdapterState
    {
        Unknown,
        Unavailable,
        NotReady,
        On,
        Ready = On,
        Disposed
    }
}
