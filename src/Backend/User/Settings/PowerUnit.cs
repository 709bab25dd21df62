/*
 * Power unit choice, WattPerKg or Ftp, WattPerKg by default.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum PowerUnit
    {
        WattPerKg,
        Ftp
    }
}
