/*
 * Holds a fixed catalogue of named tire sizes with their circumferences, exposed as a read-only
 * view over a private static list that is built once.
 */
using System.Collections.Generic;

namespace Sydenor.UI.Device.TireSize
{
    public static class TireSizeHelper
    {
        /// <summary>
        /// This returns the list itself typed as IReadOnlyList, so callers see entries in
        /// declaration order and cannot add or remove entries through this property.
        /// </summary>
        public static IReadOnlyList<TireSize> TireSizes => tireSizes;

        /// <summary>
        /// Entries are grouped by rim label in declaration order, not sorted by circumference: for
        /// example, 20" x 1.95" (1565) comes before 20" x 1-1/8" (1545). Circumferences also
        /// repeat, such as 2105 for both 700 x 25C and 650 x 38B, and 1785 for both 22" x 1-1/2"
        /// and 24" x 3/4" Tubular. A circumference therefore does not identify one entry, while
        /// Name does, and Name is what SelectedDeviceViewController compares when it checks for a
        /// tire size change.
        /// </summary>
        private static readonly List<TireSize> tireSizes = new List<TireSize>
        {
            new TireSize("700 x 18C", 2070),
            new TireSize("700 x 19C", 2080),
            new TireSize("700 x 20C", 2086),
            new TireSize("700 x 23C", 2096),
            new TireSize("700 x 25C", 2105),
            new TireSize("700C Tubular", 2130),
            new TireSize("700 x 28C", 2136),
            new TireSize("700 x 30C", 2146),
            new TireSize("700 x 32C", 2155),
            new TireSize("700 x 35C", 2168),
            new TireSize("700 x 38C", 2180),
            new TireSize("700 x 40C", 2200),
            new TireSize("700 x 44C", 2235),
            new TireSize("700 x 45C", 2242),
            new TireSize("700 x 47C", 2268),
            new TireSize("650 x 20C", 1938),
            new TireSize("650 x 23C", 1944),
            new TireSize("650 x 35A", 2090),
            new TireSize("650 x 38B", 2105),
            new TireSize("650 x 38A", 2125),
            new TireSize("12\" x 1.75\"", 935),
            new TireSize("12\" x 1.95\"", 940),
            new TireSize("14\" x 1.50\"", 1020),
            new TireSize("14\" x 1.75\"", 1055),
            new TireSize("16\" x 1.50\"", 1185),
            new TireSize("16\" x 1.75\"", 1195),
            new TireSize("16\" x 2.00\"", 1245),
            new TireSize("16\" x 1-1/8\"", 1290),
            new TireSize("16\" x 1-3/8\"", 1300),
            new TireSize("18\" x 1.50\"", 1340),
            new TireSize("18\" x 1.75\"", 1350),
            new TireSize("20\" x 1.25\"", 1450),
            new TireSize("20\" x 1.35\"", 1460),
            new TireSize("20\" x 1.50\"", 1490),
            new TireSize("20\" x 1.75\"", 1515),
            new TireSize("20\" x 1.95\"", 1565),
            new TireSize("20\" x 1-1/8\"", 1545),
            new TireSize("20\" x 1-3/8\"", 1615),
            new TireSize("22\" x 1-3/8\"", 1770),
            new TireSize("22\" x 1-1/2\"", 1785),
            new TireSize("24\" x 3/4\" Tubular", 1785),
            new TireSize("24\" x 1\"", 1753),
            new TireSize("24\" x 1-1/8\"", 1795),
            new TireSize("24\" x 1-1/4\"", 1905),
            new TireSize("24\" x 1.75\"", 1890),
            new TireSize("24\" x 2.00\"", 1925),
            new TireSize("24\" x 2.125\"", 1965),
            new TireSize("26\" x 7/8\" Tubular", 1920),
            new TireSize("26\" x 1.25\"", 1950),
            new TireSize("26\" x 1.40\"", 2005),
            new TireSize("26\" x 1.50\"", 2010),
            new TireSize("26\" x 1.75\"", 2023),
            new TireSize("26\" x 1.95\"", 2050),
            new TireSize("26\" x 2.00\"", 2055),
            new TireSize("26\" x 2.1\"", 2068),
            new TireSize("26\" x 2.125\"", 2070),
            new TireSize("26\" x 2.35\"", 2083),
            new TireSize("26\" x 3.00\"", 2170),
            new TireSize("26\" x 1-1.0\"", 1913),
            new TireSize("26\" x 1\"", 1952),
            new TireSize("26\" x 1-1/8\"", 1970),
            new TireSize("26\" x 1-3/8\"", 2068),
            new TireSize("26\" x 1-1/2\"", 2100),
            new TireSize("27\" x 1\"", 2145),
            new TireSize("27\" x 1-1/8\"", 2155),
            new TireSize("27\" x 1-1/4\"", 2161),
            new TireSize("27\" x 1-3/8\"", 2169),
            new TireSize("27.5\" x 1.50\"", 2079),
            new TireSize("27.5\" x 1.95\"", 2090),
            new TireSize("27.5\" x 2.10\"", 2148),
            new TireSize("27.5\" x 2.25\"", 2182),
            new TireSize("29\" x 2.25\"", 2281),
            new TireSize("29\" x 2.1\"", 2288),
            new TireSize("29\" x 2.2\"", 2298),
            new TireSize("29\" x 2.3\"", 2326),
        };
    }
}
