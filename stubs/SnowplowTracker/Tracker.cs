// Stand-in for SnowplowTracker's Tracker, Subject, Session and Log: builds each tracked event's
// payload (tracker protocol fields, subject, client session context, custom contexts) and hands
// it to the emitter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using SnowplowTracker.Emitters;
using SnowplowTracker.Enums;
using SnowplowTracker.Events;
using SnowplowTracker.Payloads;
using SnowplowTracker.Payloads.Contexts;

namespace SnowplowTracker
{
    /// <summary>
    /// The tracker's console log switch; this tracker writes no console log, so it stays off.
    /// </summary>
    public static class Log
    {
        public static void Off()
        {
        }
    }

    /// <summary>
    /// Who the events are about: user id, domain user id and language.
    /// </summary>
    public class Subject
    {
        private readonly TrackerPayload fields = new TrackerPayload();

        public void SetUserId(string userId)
        {
            fields.Add("uid", userId);
        }

        public void SetDomainUserId(string domainUserId)
        {
            fields.Add("duid", domainUserId);
        }

        public void SetLanguage(string language)
        {
            fields.Add("lang", language);
        }

        internal void AddTo(TrackerPayload payload)
        {
            foreach (KeyValuePair<string, string> pair in fields.GetDictionary())
            {
                payload.Add(pair.Key, pair.Value);
            }
        }
    }

    /// <summary>
    /// The client session: a new session starts when no event came for the foreground timeout
    /// (background timeout while in the background), checked every check interval. It is kept
    /// in memory for the app's run.
    /// </summary>
    public class Session
    {
        private const string SessionSchema = "iglu:com.snowplowanalytics.snowplow/client_session/jsonschema/1-0-1";

        private readonly object sync = new object();
        private readonly TimeSpan foregroundTimeout;
        private readonly TimeSpan backgroundTimeout;
        private readonly TimeSpan checkInterval;
        /// <summary>
        /// A fresh userId is drawn for each Session object, so it changes on every run; the
        /// Snowplow session reads it back from its saved file and keeps it across runs.
        /// </summary>
        private readonly string userId = Guid.NewGuid().ToString();
        private string sessionId;
        private string previousSessionId;
        private string firstEventId;
        private int sessionIndex;
        private bool background;
        private DateTime lastActivity;
        private Timer checker;

        /// <summary>
        /// Timeouts and interval are in seconds.
        /// </summary>
        public Session(string savePath, long foregroundTimeout, long backgroundTimeout, long checkInterval)
        {
            this.foregroundTimeout = TimeSpan.FromSeconds(foregroundTimeout);
            this.backgroundTimeout = TimeSpan.FromSeconds(backgroundTimeout);
            this.checkInterval = TimeSpan.FromSeconds(checkInterval);
            NewSession();
        }

        public void SetBackground(bool isBackground)
        {
            lock (sync)
            {
                background = isBackground;
            }
        }

        public void StartChecker()
        {
            lock (sync)
            {
                checker?.Dispose();
                checker = new Timer(_ => CheckTimeout(), null, checkInterval, checkInterval);
            }
        }

        public void StopChecker()
        {
            lock (sync)
            {
                checker?.Dispose();
                checker = null;
            }
        }

        /// <summary>
        /// Records the event as activity and returns the session context for it.
        /// </summary>
        internal IContext Touch(string eventId)
        {
            lock (sync)
            {
                lastActivity = DateTime.UtcNow;
                if (firstEventId == null)
                {
                    firstEventId = eventId;
                }

                return new GenericContext()
                    .SetSchema(SessionSchema)
                    .Add("userId", userId)
                    .Add("sessionId", sessionId)
                    .Add("sessionIndex", sessionIndex)
                    .Add("previousSessionId", previousSessionId)
                    .Add("storageMechanism", "LOCAL_STORAGE")
                    .Add("firstEventId", firstEventId)
                    .Build();
            }
        }

        private void CheckTimeout()
        {
            lock (sync)
            {
                TimeSpan timeout = background ? backgroundTimeout : foregroundTimeout;
                if (DateTime.UtcNow - lastActivity > timeout)
                {
                    NewSession();
                }
            }
        }

        private void NewSession()
        {
            previousSessionId = sessionId;
            sessionId = Guid.NewGuid().ToString();
            sessionIndex++;
            firstEventId = null;
            lastActivity = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Tracks events between StartEventTracking and StopEventTracking.
    /// </summary>
    public class Tracker
    {
        private const string ContextsSchema = "iglu:com.snowplowanalytics.snowplow/contexts/jsonschema/1-0-1";
        private const string TrackerVersion = "unity-standin-1";

        private readonly IEmitter emitter;
        private readonly string trackerNamespace;
        private readonly string appId;
        private readonly DevicePlatforms platform;
        private readonly bool base64Encoded;
        private volatile Subject subject;
        private volatile Session session;
        private volatile bool tracking;

        public Tracker(IEmitter emitter, string trackerNamespace, string appId, Subject subject, Session session, DevicePlatforms platform, bool base64Encoded)
        {
            this.emitter = emitter;
            this.trackerNamespace = trackerNamespace;
            this.appId = appId;
            this.subject = subject;
            this.session = session;
            this.platform = platform;
            this.base64Encoded = base64Encoded;
        }

        public void SetSubject(Subject newSubject)
        {
            subject = newSubject;
        }

        public void SetSession(Session newSession)
        {
            session = newSession;
        }

        public void StartEventTracking()
        {
            // Only the emitter is started here; the Snowplow tracker also starts the session's
            // timeout checker, which here waits for an explicit StartChecker call.
            emitter.Start();
            tracking = true;
        }

        public void StopEventTracking()
        {
            // Only the flag is cleared here: the emitter keeps sending stored events and any
            // session checker keeps running, whereas the Snowplow tracker stops both.
            tracking = false;
        }

        /// <summary>
        /// Builds the event's payload and adds it to the emitter; ignored while not tracking.
        /// </summary>
        public void Track(IEvent newEvent)
        {
            if (!tracking)
            {
                return;
            }

            string eventId = Guid.NewGuid().ToString();
            TrackerPayload payload = newEvent.GetPayload();
            payload.Add("eid", eventId);
            payload.Add("dtm", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
            payload.Add("tv", TrackerVersion);
            payload.Add("tna", trackerNamespace);
            payload.Add("aid", appId);
            payload.Add("p", PlatformCode(platform));
            subject?.AddTo(payload);

            List<IContext> contexts = newEvent.GetContexts();
            Session current = session;
            if (current != null)
            {
                contexts.Add(current.Touch(eventId));
            }

            if (contexts.Count > 0)
            {
                var all = new SelfDescribingJson(ContextsSchema, contexts.Select(c => c.GetJson().GetDictionary()).ToList());
                payload.Add("co", all.ToString());
            }

            if (base64Encoded)
            {
                Encode(payload, "ue_pr", "ue_px");
                Encode(payload, "co", "cx");
            }

            emitter.Add(payload);
        }

        private static void Encode(TrackerPayload payload, string plainKey, string encodedKey)
        {
            string plain = payload.Get(plainKey);
            if (plain == null)
            {
                return;
            }

            payload.Remove(plainKey);
            payload.Add(encodedKey, Convert.ToBase64String(Encoding.UTF8.GetBytes(plain)).TrimEnd('=').Replace('+', '-').Replace('/', '_'));
        }

        private static string PlatformCode(DevicePlatforms devicePlatform)
        {
            switch (devicePlatform)
            {
                case DevicePlatforms.Mobile:
                    return "mob";
                case DevicePlatforms.Desktop:
                    return "pc";
                case DevicePlatforms.ConnectedTV:
                    return "tv";
                default:
                    return "app";
            }
        }
    }
}
