namespace Sydenor.Backend.Device
{
    /// <summary>
    /// The way a device is reached: a radio standard, the vendor link or the built-in simulator.
    /// </summary>
    public enum ConnectionInterface
    {
        None,
        ANT,
        BLE,
        LorvaVo,
        Simulator
    }
}
