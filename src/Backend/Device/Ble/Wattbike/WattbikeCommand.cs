/*
 * One-byte command codes given in decimal: 57, 187 and 188.
 */
namespace Sydenor.Backend.Device.Ble.Wattbike
{
    public enum WattbikeCommand : byte
    {
        AtomInit0X39 = 57,
        SetWeight0XBB = 187,
        GetWeight0XBC = 188
    }
}
