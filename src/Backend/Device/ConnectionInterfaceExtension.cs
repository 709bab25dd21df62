/*
 * Maps each ConnectionInterface value to a ranking number and to two analytics labels, one
 * upper-case and one lower-case. Priority and ToAnalyticsValue throw ArgumentOutOfRangeException
 * for any value outside the four listed, while ToContextAnalyticValue falls back to string.Empty
 * instead of throwing.
 */
using System;

namespace Sydenor.Backend.Device
{
    /// <summary>
    ///     Describe supported connection interface style.
    /// </summary>
    public static class ConnectionInterfaceExtension
    {
        /// <summary>
        /// A higher number ranks higher: Simulator yields 1, so it outranks BLE, ANT and LorvaVo,
        /// which all share 0 and are therefore tied with each other.
        /// </summary>
        public static int Priority(this ConnectionInterface i)
        {
            switch (i)
            {
                case ConnectionInterface.Simulator:
                    return 1; // Prioritize over all other interface
                case ConnectionInterface.BLE:
                case ConnectionInterface.ANT:
                case ConnectionInterface.LorvaVo:
                    return 0; // Default priority
                default:
                    throw new ArgumentOutOfRangeException("i", i, null);
            }
        }

        public static string ToAnalyticsValue(this ConnectionInterface i)
        {
            switch (i)
            {
                case ConnectionInterface.Simulator:
                    return "SIMULATOR";
                case ConnectionInterface.BLE:
                    return "BLE";
                case ConnectionInterface.ANT:
                    return "ANT";
                case ConnectionInterface.LorvaVo:
                    return "TG";
                default:
                    throw new ArgumentOutOfRangeException("i", i, null);
            }
        }

        /// <summary>
        /// Gives the same mapping as ToAnalyticsValue but in lower case; the discard arm means an
        /// undefined value cast to the enum yields an empty string rather than an exception.
        /// </summary>
        public static string ToContextAnalyticValue(this ConnectionInterface value)
        {
            return value switch
            {
                ConnectionInterface.Simulator => "simulator",
                ConnectionInterface.BLE       => "ble",
                ConnectionInterface.ANT       => "ant",
                ConnectionInterface.LorvaVo => "tg",
                _                             => string.Empty
            };
        }
    }
}
