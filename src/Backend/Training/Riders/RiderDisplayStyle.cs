/*
 * Whether riders are shown by short or long name.
 */
namespace Sydenor.Backend.Training.Riders
{
    public enum RiderDisplayStyle
    {
        NameShort, 
        NameLong
    }
}
