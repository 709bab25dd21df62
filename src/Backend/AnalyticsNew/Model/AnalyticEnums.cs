/*
 * Defines the subscription states, app platforms and panorama modes used in analytics data.
 */
namespace Sydenor.Backend.AnalyticsNew.Model
{
    /// <summary>
    /// Each value is set explicitly, so the numbers stay the same if members are reordered.
    /// </summary>
    public enum AnalyticsSubscriptionType
    {
        Free = 0,
        Trial = 1,
        Premium = 2,
        Expired = 3,
        Cancelled = 4,
        Unknown = 5
    }

    public enum AnalyticAppType
    {
        Unknown = 0,
        Ios,
        Tvos,
        Osx,
        Android,
        Desktop
    }

    public enum AnalyticPanoramaModeType
    {
        Training = 0,
        Spectator = 1
    }
}
