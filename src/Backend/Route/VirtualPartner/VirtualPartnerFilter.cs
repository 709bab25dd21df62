/*
 * Turns a free-text partner search into a filter and maps ordering choices to request strings.
 * Only the first space-separated word is used. It becomes a user name if it has a letter;
 * otherwise it is tried as a time span, then as a watt/kg number, and falls back to a user name.
 * At most one criterion is set, which matches the request builder sending only one.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public class VirtualPartnerFilter
    {
        public string UserName { get; set; }

        public TimeSpan? Time { get; set; }

        public float? WattKg { get; set; }

        public VirtualPartnerOrderBy? OrderBy { get; set; }

        public VirtualPartnerOrderDirection? OrderDir { get; set; }

        /// <summary>
        /// Unset or unknown enum values give null for each part, and the request builder sends
        /// ordering only when the field name is not null.
        /// </summary>
        public (string orderBy, string orderDir) GetOrder()
        {
            var by = OrderBy == VirtualPartnerOrderBy.Wattkg ? "wattkg" : OrderBy == VirtualPartnerOrderBy.Time ? "duration" : null;
            var dir = OrderDir == VirtualPartnerOrderDirection.Ascending ? "asc" : OrderDir == VirtualPartnerOrderDirection.Descending ? "desc" : null;
            return (by, dir);
        }
    }
    
    public static class VirtualPartnerFilterHelper
    {
        /// <summary>
        /// Matches optional days followed by '.', optional hours 0-23 followed by ':', minutes, and
        /// optional seconds with up to seven fraction digits. Minutes must have a colon before or
        /// after them, so input without a colon never matches.
        /// </summary>
        private const string TimeSpanRegex = @"(?:(?:(?<dd>0*[0-9]+)[.])?(?:(?<HH>0*[2][0-3]|0*[1][0-9]|0*[0-9])[:]))?(?<mm>(?<=:)0*[0-5]?[0-9]|0*[5-9]?[0-9](?=[:]))(?:[:](?<ss>0*[0-5]?[0-9](?:[.][0-9]{0,7})?))?";
        /// <summary>
        /// Matches a number with a comma or point decimal separator, or a plain integer.
        /// </summary>
        private const string FloatRegex = @"\d*[,.]\d+|(\d+)";
        /// <summary>
        /// Matches when any ASCII letter appears anywhere in the value.
        /// </summary>
        private const string AlphaRegex = @".*[a-zA-Z]+";

        public static VirtualPartnerFilter Create(string filter, VirtualPartnerOrderBy orderBy, 
            VirtualPartnerOrderDirection orderDir)
        {
            var searchFilter = Create(filter);
            searchFilter.OrderBy = orderBy;
            searchFilter.OrderDir = orderDir;
            return searchFilter;
        }

        public static VirtualPartnerFilter Create(string filter)
        {
            if (!string.IsNullOrWhiteSpace(filter))
            {
                // Only the first word counts, so "3.5 fast" gives a watt/kg filter of 3.5 and the
                // rest is ignored.
                var strings = filter.Trim().Split(new[]{' '}, StringSplitOptions.RemoveEmptyEntries);
                if (strings.Length > 0)
                {
                    return ParseFilter(strings[0]);
                }
            }
            return new VirtualPartnerFilter();
        }
        
        private static VirtualPartnerFilter ParseFilter(string filterValue)
        {
            var result = new VirtualPartnerFilter();
            if (string.IsNullOrWhiteSpace(filterValue))
                return result;
            
            // Letters always win, so "12abc" is a user name.
            if (HasAlphaChar(filterValue))
            {
                result.UserName = filterValue;
                return result;
            }
            
            // Time is tried before watt/kg, so "3:30" becomes a time; "3.5" has no colon and goes
            // on to watt/kg.
            result.Time = ParseTime(filterValue);
            if (result.Time != null)
                return result;
            
            result.WattKg = ParseWattKg(filterValue);
            if (result.WattKg != null)
                return result;

            result.UserName = filterValue;
            return result;
        }

        private static bool HasAlphaChar(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;
            
            var regex = new Regex(AlphaRegex);
            return regex.IsMatch(value);
        }

        internal static TimeSpan? ParseTime(string filterValue)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filterValue))
                    return null;
                
                var regex = new Regex(TimeSpanRegex);
                var match = regex.Match(filterValue);
                // One colon without days is minutes:seconds, so zero hours are put in front.
                if (match.Success && !match.Groups["dd"].Success && filterValue.Split(':').Length == 2)
                    match = regex.Match("0:" + filterValue);
                if (match.Success)
                    return TimeSpan.Parse(match.Value);

                return null;
            }
            catch 
            {
                // Any parse failure means "not a time", so the caller goes on to the next
                // interpretation.
                return null;
            }
        }

        internal static float? ParseWattKg(string filterValue)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filterValue))
                    return null;
                
                var regex = new Regex(FloatRegex);
                if (regex.IsMatch(filterValue))
                {
                    var match = regex.Match(filterValue);
                    // The number must be longer than what is left after removing it, so "3.5"
                    // leaves "" and is accepted. "1-2" matches "1" and leaves "-2", so it is
                    // rejected and ends up as a user name.
                    if (filterValue.Replace(match.Value, string.Empty).Length < match.Value.Length)
                    {
                        // A comma is treated as a decimal point, and the result is rounded to two
                        // places, so "3,456" becomes 3.46.
                        return (float)Math.Round(float.Parse(match.Value.Replace(',', '.'),CultureInfo.InvariantCulture),2);
                    }
                }
                    
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
