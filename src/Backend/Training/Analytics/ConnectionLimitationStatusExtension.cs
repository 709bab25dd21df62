/*
 * Turns a ConnectionLimitationStatus flags value into strings for analytics. ToAnalyticsValue
 * splits the value into its set non-zero flags and joins their names with commas.
 * ToContextAnalyticsValue builds one fixed string for the incoming and outgoing cases.
 */
using System.Linq;
using MPCommon.Messages;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training.Analytics
{
    public static class ConnectionLimitationStatusExtension
    {
        private const string IncomingLimitationGaName = "incomming";
        private const string OutgoingLimitationGaName = "outgoing";
        private const string NoLimitationGaName = "none";

        internal static string ToAnalyticsValue(this ConnectionLimitationStatus thiz)
        {
            // The names are joined in the order GetValues yields the flags, with no space after
            // each comma; a value of 0 gives an empty string, because the list excludes 0.
            return string.Join(",", thiz.ToSingleValueList().Select(st => st.ToSingleAnalyticsValue()));
        }

        private static System.Collections.Generic.IEnumerable<ConnectionLimitationStatus> ToSingleValueList(
            this ConnectionLimitationStatus thiz)
        {
            // Keeps each enum member that is contained in thiz; 0 is dropped because HasFlag(0) is
            // true for every value.
            return EnumUtils<ConnectionLimitationStatus>.GetValues().Where(eValue => thiz.HasFlag(eValue) && eValue != 0).ToArray();
        }

        private static string ToSingleAnalyticsValue(this ConnectionLimitationStatus type)
        {
            switch (type)
            {
                case ConnectionLimitationStatus.OutgoingLimitation:
                    return OutgoingLimitationGaName;
                case ConnectionLimitationStatus.IncomingLimitation:
                    return IncomingLimitationGaName;
                // Any other flag member lands here, so a combined value can contain "none" beside
                // real names.
                default:
                    return NoLimitationGaName;
            }
        }
        
        internal static string ToContextAnalyticsValue(this ConnectionLimitationStatus value)
        {
            // No limitation gives an empty string, not "none".
            if (value == 0)
            {
                return string.Empty;
            }

            // Both flags give one fixed string with a space after the comma, unlike the comma-only
            // join in ToAnalyticsValue.
            if (value.HasFlag(ConnectionLimitationStatus.IncomingLimitation) &&
                value.HasFlag(ConnectionLimitationStatus.OutgoingLimitation))
            {
                return "outgoing, incomming";
            }

            // Any non-zero value without the outgoing flag yields the incoming name, even if the
            // incoming flag is also absent.
            return !value.HasFlag(ConnectionLimitationStatus.OutgoingLimitation) ? IncomingLimitationGaName : OutgoingLimitationGaName;
        }
    }
}
