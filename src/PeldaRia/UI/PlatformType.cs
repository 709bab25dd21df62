/*
 * UI platform classes: Mobile, Desktop and TvOS; Mobile is zero.
 */
namespace PeldaRia.UI
{
    public enum PlatformType
    {
        Mobile,
        Desktop,
        TvOS
    }
}
