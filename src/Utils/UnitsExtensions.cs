using PeldaRia.Utils.Units;

namespace Sydenor.Utils
{
    /// <summary>
    /// Formats sizes, distances and climbs of the values themselves, the way Units does.
    /// </summary>
    public static class UnitsExtensions
    {
        public static string FormatMemory(this long bytes)
        {
            return Units.FormatMemory(bytes);
        }

        public static string FormatDistance(this double meters, UnitSystem unitSystem)
        {
            return Units.FormatDistance(meters, unitSystem);
        }

        public static string FormatClimb(this int meters, UnitSystem unitSystem)
        {
            return Units.FormatClimb(meters, unitSystem);
        }
    }
}
