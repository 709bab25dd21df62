/*
 * Analytics component kinds Screen, View or Rect; Screen is zero.
 */
namespace Sydenor.UI.RemoteAnalytics.Model
{
    public enum AnalyticsComponentType
    {
        Screen,
        View,
        Rect
    }
}
