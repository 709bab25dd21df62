// Stand-in for the Unity engine: UnityEngine.CrashReportHandler (there is no crash report service here).
namespace UnityEngine.CrashReportHandler
{
    /// <summary>Key/value metadata that would go with a crash report; there is no report to go with, so it is dropped.</summary>
    public static class CrashReportHandler
    {
        public static void SetUserMetadata(string key, string value)
        {
        }
    }
}
