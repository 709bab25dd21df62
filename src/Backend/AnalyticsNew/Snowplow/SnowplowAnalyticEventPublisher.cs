/*
 * Publishes analytic events through a Snowplow tracker. The constructor builds an emitter, then a
 * tracker with a fixed namespace, an application id made of environment and platform, and the
 * current subject and session. It also subscribes to subject and session changes so the tracker
 * stays current. Each event passes the preprocessor, which may drop it, then the processor, then
 * the tracker. Warning 618, for use of obsolete members, is disabled for the file.
 */
#pragma warning disable 618

namespace Sydenor.Backend.AnalyticsNew.Snowplow
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using JetBrains.Annotations;
    using NLog;
    using Sydenor.Backend.AnalyticsNew.Model;
    using PeldaRia.Configurations;
    using PeldaRia.Logging;
    using SnowplowTracker;
    using SnowplowTracker.Emitters;
    using SnowplowTracker.Enums;
    using SnowplowTracker.Storage;
    using UnityEngine;

    [UsedImplicitly]
    public class SnowplowAnalyticEventPublisher : IAnalyticEventPublisher, IDisposable
    {
        private static readonly ILogger AnalyticsLog = SydenorLogger.GetLogger("Analytics");
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private const string TrackerNamespace = "sydenor-app-ar-main";
        private const string ApplicationId = "{0}-app-{1}";

        private const string OsxAppIdPlatform = "osx";
        private const string WinAppIdPlatform = "win";
        private const string AndroidAppIdPlatform = "android";
        private const string IphoneAppIdPlatform = "ios";
        private const string AppleTvAppIdPlatform = "tvos";
        private const string OtherAppIdPlatform = "other";
        private const string DevEnvironment = "dev";
        private const string ProdEnvironment = "prod";

        private const string EmitterDatabaseDebugFile = "snowplow_events_lite_debug.db";

        private readonly IEmitter emitter;

        private readonly Tracker tracker;

        private readonly ISnowplowEventProcessor eventProcessor;

        private readonly ISnowplowUserSubjectFactory subjectFactory;

        private readonly ISnowplowEventPreprocessor snowplowEventPreprocessor;

        private readonly ISnowplowUserSessionManager snowplowUserSessionManager;

        public SnowplowAnalyticEventPublisher(string endpoint, IBuildConfig buildConfig, ISnowplowEventProcessor eventProcessor, ISnowplowUserSubjectFactory subjectFactory, ISnowplowEventPreprocessor snowplowEventPreprocessor, ISnowplowUserSessionManager snowplowUserSessionManager)
        {
            this.eventProcessor = eventProcessor;
            this.subjectFactory = subjectFactory;
            this.snowplowEventPreprocessor = snowplowEventPreprocessor;
            this.snowplowUserSessionManager = snowplowUserSessionManager;

            // Disable console log by default
            SnowplowTracker.Log.Off();

            // The emitter must exist before the tracker, which is given it.
            emitter = CreateEmitter(buildConfig, endpoint);

            var platform = GetPlatformGroup(buildConfig);

            tracker = new Tracker(
                emitter,
                TrackerNamespace,
                GetApplicationId(buildConfig),
                subjectFactory.GetSubject(),
                snowplowUserSessionManager.GetSession(),
                platform,
                true
            );


            // Handlers are attached only after the tracker exists, because both of them write into
            // it.
            subjectFactory.SubjectChanged += SubjectFactoryOnSubjectChanged;
            this.snowplowUserSessionManager.SessionChanged += SnowplowUserSessionManagerOnSessionChanged;

            // Tracking starts last, once emitter, subject and session are all in place.
            tracker.StartEventTracking();
        }

        private void SnowplowUserSessionManagerOnSessionChanged(object sender, EventArgs e)
        {
            tracker.SetSession(snowplowUserSessionManager.GetSession());
        }

        /// <summary>
        /// Any exception from preprocessing, processing or tracking is logged and turned into a
        /// false result. The returned task is already complete.
        /// </summary>
        public Task<bool> PublishAsync(AnalyticEvent ae)
        {
            try
            {
                PublishEventInternal(ae);
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Analytic event publishing was failed");
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Events are handled in order, and the first exception stops the loop. Events before it
        /// are already tracked even though the result is false. A null sequence also ends in false.
        /// </summary>
        public Task<bool> PublishAllAsync(IEnumerable<AnalyticEvent> events)
        {
            try
            {
                foreach (var ae in events)
                {
                    PublishEventInternal(ae);
                }

                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Analytic events publishing were failed");
                return Task.FromResult(false);
            }
        }

        public Task<bool> PublishContainerAsync(AnalyticEventsContainer container)
        {
            return PublishAllAsync(container.Events);
        }

        /// <summary>
        /// Errors while unsubscribing or stopping are logged, not thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                subjectFactory.SubjectChanged -= SubjectFactoryOnSubjectChanged;
                snowplowUserSessionManager.SessionChanged -= SnowplowUserSessionManagerOnSessionChanged;
                tracker?.StopEventTracking();
                emitter?.Stop();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Snowplow event publisher disposing error");
            }
        }

        private void SubjectFactoryOnSubjectChanged(object sender, EventArgs e)
        {
            tracker.SetSubject(subjectFactory.GetSubject());
        }

        private void PublishEventInternal(AnalyticEvent ae)
        {
            // A null from the preprocessor means the event is dropped without tracking or logging.
            var processed = snowplowEventPreprocessor.Process(ae);

            if (processed == null)
            {
                return;
            }

            var ev = eventProcessor.Process(processed);
            if (ev != null)
            {
                tracker.Track(ev);
            }

            // The debug line is written even when the processor returned null. In that case
            // nothing was tracked and the body is empty.
            if (AnalyticsLog.IsDebugEnabled)
            {
                AnalyticsLog.Debug("SNOWPLOW: event {Name} was sent with body: {Body}", ae.Name, ev?.GetPayload());
            }
        }

        /// <summary>
        /// Checked in order, so a Lorvavo build counts as Mobile and the Editor as Desktop. Any
        /// other build falls through to General.
        /// </summary>
        private static DevicePlatforms GetPlatformGroup(IBuildConfig buildConfig)
        {
            if (buildConfig.IsAndroid || buildConfig.IsIOs || buildConfig.IsLorvavoApp)
            {
                return DevicePlatforms.Mobile;
            }

            if (buildConfig.IsTvOs)
            {
                return DevicePlatforms.ConnectedTV;
            }

            if (buildConfig.IsOsx || buildConfig.IsWin || buildConfig.IsEditor)
            {
                return DevicePlatforms.Desktop;
            }

            // Unknown platform
            return DevicePlatforms.General;
        }

        private static IEmitter CreateEmitter(IBuildConfig buildConfig, string endpoint)
        {
            // Only Windows and macOS builds try a file-backed event store. Dev builds use a
            // separate debug file, so their queued events stay apart from the production file.
            if (buildConfig.IsWin || buildConfig.IsOsx)
            {
                try
                {
                    if (IsDevEnvironment(buildConfig))
                    {
                        return new AsyncEmitter(endpoint, HttpProtocol.HTTPS, HttpMethod.POST, 500, 52000L, 52000L, new EventStore(EmitterDatabaseDebugFile, true));
                    }

                    return new AsyncEmitter(endpoint, HttpProtocol.HTTPS, HttpMethod.POST, 500, 52000L, 52000L, new EventStore("snowplow_events_lite.db", true));
                }
                catch (Exception e)
                {
                    // If the persisted store cannot be created, control falls through to the
                    // in-memory emitter below instead of failing.
                    Log.Warn(e, "Cannot create new instance of snowplow emmiter (with persisted event store), cause: {Message}", e.Message);
                    Log.Info("Try to create emiter with in memory event store");
                }
            }

            // Used directly on every other platform and as the fallback on desktop.
            return new AsyncEmitter(endpoint, HttpProtocol.HTTPS, HttpMethod.POST, 500, 52000L, 52000L, new InMemoryEventStore(10000));
        }

        private static string GetApplicationId(IBuildConfig buildConfig)
        {
            // Fills "{0}-app-{1}" with environment and platform, e.g. a debug Windows player gives
            // "dev-app-win" and a release Android build gives "prod-app-android".
            return string.Format(ApplicationId, GetEnvironment(buildConfig), GetPlatform(buildConfig));
        }

        private static string GetEnvironment(IBuildConfig buildConfig)
        {
            if (IsDevEnvironment(buildConfig))
            {
                return DevEnvironment;
            }

            // Force prod environment in all platforms outside Editor and Debug
            return ProdEnvironment;
        }

        private static bool IsDevEnvironment(IBuildConfig buildConfig)
        {
            // Any one of Debug, Editor or SystemConfig.IsDev is enough. The same test also chooses
            // the debug event store file.
            return buildConfig.IsDebug || buildConfig.IsEditor || SystemConfig.IsDev;
        }

        private static string GetPlatform(IBuildConfig buildConfig)
        {
            // Keyed on the runtime platform rather than on the build flags that GetPlatformGroup
            // uses. Editors report the same value as their player, and platforms without a case,
            // such as Linux, report "other".
            switch (buildConfig.Platform)
            {
                case RuntimePlatform.OSXEditor: return OsxAppIdPlatform;
                case RuntimePlatform.OSXPlayer: return OsxAppIdPlatform;
                case RuntimePlatform.WindowsEditor: return WinAppIdPlatform;
                case RuntimePlatform.WindowsPlayer: return WinAppIdPlatform;
                case RuntimePlatform.IPhonePlayer: return IphoneAppIdPlatform;
                case RuntimePlatform.Android: return AndroidAppIdPlatform;
                case RuntimePlatform.tvOS: return AppleTvAppIdPlatform;
                default: return OtherAppIdPlatform;
            }
        }
    }
}
