/*
 * Trainer modes with explicit values 0 to 3.
 */
namespace Sydenor.Backend.Device.Ble.Wahoo
{
    public enum ResistanceMode
    {
        Resistance = 0,
        Standard = 0x01,
        Ergo = 0x02,
        Sim = 0x03
    }
}
