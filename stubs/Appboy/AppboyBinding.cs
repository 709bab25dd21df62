// Stand-in for the Braze (Appboy) native SDK binding: no native SDK is on this host, so the
// calls go nowhere.
using System.Collections.Generic;

namespace Appboy
{
    /// <summary>
    /// Calls into the native Braze SDK; with none present they do nothing.
    /// </summary>
    public static class AppboyBinding
    {
        public static void ChangeUser(string userId)
        {
        }

        public static void WipeData()
        {
        }

        public static void LogCustomEvent(string eventName)
        {
        }

        public static void LogCustomEvent(string eventName, Dictionary<string, object> properties)
        {
        }

        public static void LogInAppMessageImpression(string inAppMessageJson)
        {
        }
    }
}
