/*
 * Ride mode choice, with Unset as the zero default.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum RideMode
    {
        Unset, 
        JustRide, 
        TimeTrial
    }
}
