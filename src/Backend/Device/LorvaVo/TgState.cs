/*
 * Whether the device is On (0) or Off (1).
 */
namespace Sydenor.Backend.Device.LorvaVo
{
    public enum TgState
    {
        On,
        Off
    }
}
