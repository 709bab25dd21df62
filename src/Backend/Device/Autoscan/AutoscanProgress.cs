namespace Sydenor.Backend.Device.Autoscan
{
    /// <summary>
    /// Phase of an automatic scan: scanning, connecting the power source, connecting the others.
    /// </summary>
    public enum AutoscanProgress
    {
        None,
        Scan,
        ConnectPower,
        ConnectOther
    }
}
