/*
 * Identifies how a user signed in; it is used by login, auth exception handling and analytics.
 */
namespace Sydenor.Backend.Login
{
    public enum AuthType
    {
        UserId,
        EmailPass,
        Facebook,
        AppleId,
        Lorvavo,
        Guest
    }
}
