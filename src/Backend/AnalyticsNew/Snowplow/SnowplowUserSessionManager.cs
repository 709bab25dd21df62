/*
 * Owns the current Snowplow Session and swaps it out when a user is unregistered. Reads of the
 * session and calls that set its background state or start and stop its checker run under one
 * lock. UnregisterUser puts a newly built session in place and then raises SessionChanged.
 * GetSessionUserId reads the session's non-public userId field through reflection.
 */
using System;
using System.Reflection;
using JetBrains.Annotations;
using PeldaRia.Logging;
using NLog;
using SnowplowTracker;

namespace Sydenor.Backend.AnalyticsNew.Snowplow
{
    [UsedImplicitly]
    public class SnowplowUserSessionManager : ISnowplowUserSessionManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private Session session;
        private readonly object sessionLock;

        private readonly FieldInfo sessionUserIdFieldInfo;
        
        public event EventHandler SessionChanged;
        
        public SnowplowUserSessionManager()
        {
            sessionLock = new object();
            CreateNewSession();
            // GetField returns null if Session has no such instance field, and GetSessionUserId
            // then returns null.
            sessionUserIdFieldInfo = typeof(Session).GetField("userId", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        public Session GetSession()
        {
            lock (sessionLock)
            {
                return session;
            }
        }

        public void UserSessionActivityChanged(bool appOnBackground)
        {
            lock (sessionLock)
            {
                session.SetBackground(appOnBackground);
                Log.Debug("Snowplow session was set as background: [{IsBackground}]", appOnBackground);
            }
        }

        public void StartChecking()
        {
            lock (sessionLock)
            {
                session.StartChecker();
                Log.Debug("Snowplow session checker started");
            }
        }

        public void StopChecking()
        {
            lock (sessionLock)
            {
                session.StopChecker();
                Log.Debug("Snowplow session checker stoped");
            }
        }

        public void UnregisterUser()
        {
            CreateNewSession();
            // The event is raised after the swap, so handlers calling GetSession get the new
            // session.
            SessionChanged?.Invoke(this, EventArgs.Empty);
        }

        public string GetSessionUserId()
        {
            // This read does not take sessionLock.
            return (string)sessionUserIdFieldInfo?.GetValue(session);
        }

        private void CreateNewSession()
        {
            // The session is built outside the lock, and only the reference swap is locked. Its
            // checker is not started here, so StartChecking has to be called again for a
            // replacement session.
            var updatedSession = new Session(null, 300L, 1800L, 30L);
            lock (sessionLock)
            {
                session = updatedSession;
            }

            Log.Info("New SNOWPLOW session was created");
        }
    }
}
