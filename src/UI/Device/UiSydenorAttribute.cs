/*
 * Attribute ids with explicit values; zone, Ftp and WKG sit at 2000 to 2003, and Distance at 12.
 */
namespace Sydenor.UI.Device
{
    public enum UiSydenorAttribute
    {
        None = 0,
        HeartRate = 1,
        Cadence = 2,
        Speed = 3,
        Power = 4,
        PowerZone = 2000,
        HeartRateZone = 2001,
        Ftp = 2002,
        WKG = 2003,
        Distance = 12
    }
}
