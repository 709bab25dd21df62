// Stand-in for the Unity engine: UnityEngine.CrashReportHandler (there is no crash report service here).
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
    /// <summary>Key/value metadata that would go with a crash report; kept in memory, nothing is sent.</summary>
    public static class CrashReportHandler
    {
        private static readonly Dictionary<string, string> metadata = new Dictionary<string, string>();

        public static void SetUserMetadata(string key, string value)
        {
            lock (metadata)
            {
                metadata[key] = value;
            }
        }
    }
}
