using PeldaRia.Utils;

namespace Sydenor.Backend.User.Settings
{
    /// <summary>
    /// Reads a ride mode from its name.
    /// </summary>
    public static class RideModeExtension
    {
        /// <summary>
        /// The mode named by the text, ignoring case (e.g. "timeTrial"); Unset for a missing,
        /// blank or unknown name.
        /// </summary>
        public static RideMode ToRideMode(this string value)
        {
            return EnumUtils<RideMode>.TryConvert(value, out var mode, true) ? mode : RideMode.Unset;
        }
    }
}
