// Stand-in for the Unity engine: UnityEngine.Analytics (Unity Analytics, a service not reachable here).
namespace UnityEngine.Analytics
{
    /// <summary>Unity Analytics events; the service is never initialised here, so every event is refused.</summary>
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName) => AnalyticsResult.NotInitialized;
    }

    /// <summary>Results of analytics calls.</summary>
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2
    }
}
