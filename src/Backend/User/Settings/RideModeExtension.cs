using System;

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
            return !string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), true, out RideMode mode) && Enum.IsDefined(typeof(RideMode), mode)
                ? mode
                : RideMode.Unset;
        }
    }
}
