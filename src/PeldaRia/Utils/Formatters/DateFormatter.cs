using System;
using System.Globalization;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Dates as the API writes them.
    /// </summary>
    public static class DateFormatter
    {
        /// <summary>
        /// The calendar date as yyyy-MM-dd in UTC; a local time is converted first, a date with
        /// no zone (as from a date picker) is taken as it is.
        /// </summary>
        public static string FormatDateUtc(this DateTime value)
        {
            var utc = value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value;
            return utc.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
