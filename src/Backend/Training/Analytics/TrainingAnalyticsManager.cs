/*
 * Sends the start and completion analytics events for activities. Each method registers a context
 * collector built from its arguments, then sends an event by name, plus a tutorial event where
 * that applies. Every method catches all exceptions and logs a warning, so an awaiting caller
 * never sees a failure.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MPCommon.Messages;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Training;

namespace Sydenor.Backend.Training.Analytics
{
    [UsedImplicitly]
    public class TrainingAnalyticsManager : ITrainingAnalyticsManager
    {
        private const string ActivityStartRequested = "activity_start_requested";
        private const string TutorialRideStarted = "tutorial_ride_started";
        private const string ActivityCompleted = "activity_completed";
        private const string TutorialRideCompleted = "tutorial_ride_completed";

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IAnalyticEventManager analyticEventManager;
        private readonly IServerDateTimeProvider serverDateTimeProvider;

        public TrainingAnalyticsManager(IAnalyticEventManager analyticEventManager, IServerDateTimeProvider serverDateTimeProvider)
        {
            this.analyticEventManager = analyticEventManager;
            this.serverDateTimeProvider = serverDateTimeProvider;
        }

        /// <summary>
        /// A null settings argument, or a failure in any step, ends in the catch. In that case
        /// neither event is sent, unless the failure comes after the first send.
        /// </summary>
        public async Task SendActivityStartRequestedAsync(TrainingPrepareSettingsData settings, bool deviceReady)
        {
            try
            {
                analyticEventManager.CreateContextDataCollector<ActivityBaseContextCollector>()
                                    .WithStartUtc(serverDateTimeProvider.ServerTimeUtc)
                                    .WithHourOffset(DateTimeOffset.Now.Offset.Hours)
                                    .WithSettings(settings)
                                    .WithPowerSource(deviceReady)
                                    .Register();
                
                await analyticEventManager.CreateEventDataCollector(ActivityStartRequested).SendAsync();

                // The tutorial event is sent only after activity_start_requested succeeds.
                if (settings.Tutorial)
                {
                    await analyticEventManager.CreateEventDataCollector(TutorialRideStarted).SendAsync();
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Send event: activity start requested was failed");
            }
        }

        /// <summary>
        /// Warmup completion; it differs from the cooldown overload only in using WithWarmUp.
        /// </summary>
        public async Task SendActivityCompletedAsync(WarmupTraining warmup, bool videoAvailable,
                                                     ConnectionLimitationStatus status, double powerRation)
        {
            try
            {
                analyticEventManager.CreateContextDataCollector<ActivityCompletedAnalyticsContextCollector>()
                                    .WithWarmUp(warmup)
                                    .WithVideoDisplay(videoAvailable)
                                    .WithMpLimitation(status)
                                    .WithPowerAvailability(powerRation)
                                    .Register();

                await analyticEventManager.CreateEventDataCollector(ActivityCompleted).SendAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Send event: activity completed (warmup) was failed");
            }
        }
        
        public async Task SendActivityCompletedAsync(CooldownTraining cooldown, bool videoAvailable,
                                                     ConnectionLimitationStatus status, double powerRation)
        {
            try
            {
                analyticEventManager.CreateContextDataCollector<ActivityCompletedAnalyticsContextCollector>()
                                    .WithCoolDown(cooldown)
                                    .WithVideoDisplay(videoAvailable)
                                    .WithMpLimitation(status)
                                    .WithPowerAvailability(powerRation)
                                    .Register();

                await analyticEventManager.CreateEventDataCollector(ActivityCompleted).SendAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Send event: activity completed (cooldown) was failed");
            }
        }
        
        /// <summary>
        /// Workout completion registers no connection limitation, unlike the other overloads.
        /// </summary>
        public async Task SendActivityCompletedAsync(WorkoutTraining workout, bool videoAvailable, double powerRation)
        {
            try
            {
                analyticEventManager.CreateContextDataCollector<ActivityCompletedAnalyticsContextCollector>()
                                    .WithAnalyticData(workout)
                                    .WithVideoDisplay(videoAvailable)
                                    .WithPowerAvailability(powerRation)
                                    .Register();

                await analyticEventManager.CreateEventDataCollector(ActivityCompleted).SendAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Send event: activity completed (workout) was failed");
            }
        }

        /// <summary>
        /// Route completion; analyticsData.Training is read twice, so a null Training fails inside
        /// the try and only a warning is logged.
        /// </summary>
        public async Task SendActivityCompletedAsync(IRouteActivityAnalyticsData analyticsData)
        {
            try
            {
                analyticEventManager.CreateContextDataCollector<ActivityCompletedAnalyticsContextCollector>()
                                    .WithAnalyticData(analyticsData.Training)
                                    .WithVideoDisplay(analyticsData.VideoAvailable)
                                    .WithMpLimitation(analyticsData.ConnectionLimitation)
                                    .WithDrafting(analyticsData.DraftingEnabled)
                                    .WithPinTeleportUsed(analyticsData.Training.DistanceChanged)
                                    .WithPowerAvailability(analyticsData.GetPowerAvailableRatio())
                                    .Register();
                // When TutorialMode is set, tutorial_ride_completed is sent only after
                // activity_completed succeeds.
                await analyticEventManager.CreateEventDataCollector(ActivityCompleted).SendAsync();

                if (analyticsData.TutorialMode)
                {
                    await analyticEventManager.CreateEventDataCollector(TutorialRideCompleted).SendAsync();
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Send event: activity completed (route training) was failed");
            }
        }
    }
}
