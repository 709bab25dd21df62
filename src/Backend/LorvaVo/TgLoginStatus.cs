/*
 * Enumerates login states, split into B2C and B2B cases, numbered 0–5.
 */
namespace Sydenor.Backend.LorvaVo
{
    public enum TgLoginStatus
    {
        Unknown = 0,
        B2CNotLogged = 1,
        B2CAdmin = 2,
        B2CSharing = 3,
        B2BNotLogged = 4,
        B2BLogged = 5
    }
}
