/*
 * Model identifiers with explicit values 0x1A and 0x1C to 0x1E.
 */
namespace Sydenor.Backend.Device.Ble.Wattbike
{
    public enum Model
    {
        Atom0X1A = 0x1A,
        Pt0X1C = 0x1C,
        Nucleus0X1D = 0x1D,
        AtomX0X1E = 0x1E
    }
}
