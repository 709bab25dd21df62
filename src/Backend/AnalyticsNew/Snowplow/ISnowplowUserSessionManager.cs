/*
 * Provides the Snowplow Session and the session user id, and raises SessionChanged. It also starts
 * and stops checking, and takes background changes and user removal.
 */
using System;
using SnowplowTracker;

namespace Sydenor.Backend.AnalyticsNew.Snowplow
{
    public interface ISnowplowUserSessionManager
    {
        event EventHandler SessionChanged;
        Session GetSession();
        void UserSessionActivityChanged(bool appOnBackground);
        void StartChecking();
        void StopChecking();
        void UnregisterUser();
        string GetSessionUserId();
    }
}
