/*
 * Map styles with fixed values: satellite, outdoor and street.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum MapType
    {
        Satellite = 0,
        Outdoor = 1,
        Street = 2
    }
}
