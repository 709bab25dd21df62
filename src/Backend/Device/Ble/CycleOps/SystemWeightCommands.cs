/*
 * One-byte commands that set (0x01) or read (0x02) the system weight.
 */
namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public enum SystemWeightCommands : byte
    {
        SetSystemWeight = 0x01,
        GetSystemWeight = 0x02
    }
}
