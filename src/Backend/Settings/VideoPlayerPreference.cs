/*
 * Video player preference: None by default, else Compatibility or HighQuality.
 */
namespace Sydenor.Backend.Settings
{
    public enum VideoPlayerPreference
    {
        None,
        Compatibility,
        HighQuality
    }
}
