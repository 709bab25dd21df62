/*
 * Collects one "activity_record_event" per training and sends it. The Set… methods store flags and
 * durations in fields. SetTrainingData then writes those fields, together with the training's
 * analytics data, into a single event collector. Send adds "activity_created" and dispatches the
 * event. Setters must therefore run before SetTrainingData: SetCommonParams and SetTelemetryData
 * read the fields only at that moment, and this class reads nothing that is set afterwards. Send
 * warns and does nothing unless SetTrainingData has added parameters.
 */
using System;
using MPCommon.Messages;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Utils.Threading;
using UnityEngine;

namespace Sydenor.Backend.Training.Analytics
{
    public class TrainingAnalytics : EventAggregatorSubscriber, ITrainingAnalytics
    {
        private const string ActivityRecordEventName = "activity_record_event";
        private const string ActivityCreatedParamName = "activity_created";

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Created once in the constructor and reused for every parameter, so one instance produces
        /// one event.
        /// </summary>
        private readonly IAnalyticEventDataCollector eventDataCollector;
        /// <summary>
        /// Frame counter value taken when the training begins; SetFrameData subtracts it from the
        /// end value.
        /// </summary>
        private readonly int startFrameCount;

        private double cooldownDuration;
        private double warmupDuration;
        private bool isEventReenter;
        private bool isExecutedByTutorial;
        private bool wasTrainingPartSkipped;
        private bool isDraftingEnabled;
        private bool wasUserCanceled;

        private double powerAvailable;
        private bool autoPauseEnabled;
        private ConnectionLimitationStatus connectionLimitationStatus;

        private double dashboardLoadingDuration;
        private double screenLoadingDuration;

        private bool preparingRouteTimeouted;
        private bool mapShowedByUser;
        
        public TrainingAnalytics(IAnalyticEventManager analyticEventManager, int startFrameCount) : base(null, true)
        {
            eventDataCollector = analyticEventManager?.CreateEventDataCollector(ActivityRecordEventName) ??
                                 throw new ArgumentNullException(nameof(analyticEventManager));

            // Starts as true, so the event reports "cancelled_by_user" as true unless
            // SetCancelledByUser(false) is called first.
            wasUserCanceled = true;
            this.startFrameCount = startFrameCount;
        }

        public void Send(bool isActivityCreated)
        {
            // Only SetTrainingData adds parameters, so if it returned early or failed on its first
            // call the collector is empty and nothing is sent.
            if (eventDataCollector.ParamsCount <= 0)
            {
                Log.Warn($"Analytics about training can not be send, cause it does not contain any data");
                return;
            }
            
            eventDataCollector.WithParameterValue(ActivityCreatedParamName, isActivityCreated);
            
            // Send does not await the send, so its own call returns before the data goes out.
            eventDataCollector.SendAsync().AsyncCall();
        }

        public void SetDashboardLoadingDuration(double dashboardLoadingDurationInSecs)
        {
            dashboardLoadingDuration = dashboardLoadingDurationInSecs;
        }

        public void SetRideScreenLoadingDuration(double rideScreenLoadingDurationInSecs)
        {
            screenLoadingDuration = rideScreenLoadingDurationInSecs;
        }

        public void SetPreparingRouteTimeouted()
        {
            preparingRouteTimeouted = true;
        }

        public void SetMapShowedByUser()
        {
            mapShowedByUser = true;
        }

        public void SetExecutedByTutorial(bool byTutorial)
        {
            isExecutedByTutorial = byTutorial;
        }
        
        public void SetTrainingPartSkipped(bool skipped)
        {
            wasTrainingPartSkipped = skipped;
        }
        
        public void SetDraftingEnabled(bool enabled)
        {
            isDraftingEnabled = enabled;
        }

        public void SetCancelledByUser(bool wasCanceled)
        {
            wasUserCanceled = wasCanceled;
        }

        public void SetTrainingData(IAnalyticTraining training, int endFrameCount)
        {
            // A null training and a training with no analytics data are handled the same way: no
            // parameters are written.
            var activityAnalyticData = training?.GetAnalyticsData();
            if (activityAnalyticData == null)
            {
                return;
            }

            // A failure partway through, such as ConvertType throwing, leaves the parameters added
            // so far in place. The steps after it are skipped, and Send can still dispatch the
            // partial event.
            try
            {
                SetCommonParams();
                SetTelemetryData();
                SetTrainingData(activityAnalyticData);
                SetFrameData(endFrameCount, activityAnalyticData);
                SetRiderData(activityAnalyticData.UserRider);
            }
            catch (Exception e)
            {
                Log.Error(e, $"Cannot set training analytics data, cause :{e.Message}");
            }
        }

        public void SetCooldownDuration(double duration)
        {
            cooldownDuration = duration;
        }

        public void SetWarmupDuration(double duration)
        {
            warmupDuration = duration;
        }

        public void SetPowerAvailable(double value)
        {
            powerAvailable = value;
        }

        public void SetAutoPauseEnabled(bool value)
        {
            autoPauseEnabled = value;
        }

        public void SetMpConnectionLimitation(ConnectionLimitationStatus connectionLimitation)
        {
            connectionLimitationStatus = connectionLimitation;
        }

        public void SetEventReenter()
        {
            isEventReenter = true;
        }

        /// <summary>
        /// Maps the training type to its analytics label; the InstantRide label is spelled
        /// "InstatnRide".
        /// </summary>
        public static string ConvertType(AnalyticTrainingType trainingType)
        {
            switch (trainingType)
            {
                case AnalyticTrainingType.Workout:
                    return "Workout";
                case AnalyticTrainingType.GroupRide:
                    return "GroupRide";
                case AnalyticTrainingType.Race:
                    return "Race";
                case AnalyticTrainingType.TimeTrial:
                    return "TimeTrial";
                case AnalyticTrainingType.Training:
                    return "Training";
                case AnalyticTrainingType.InstantRide:
                    return "InstatnRide";
                case AnalyticTrainingType.FtpTest:
                    return "FtpTest";
                default:
                    // An unlisted type throws here; inside SetTrainingData this is caught and
                    // logged.
                    throw new ArgumentOutOfRangeException(nameof(trainingType), trainingType, null);
            }
        }

        private void SetRiderData(Riders.IRider rider)
        {
            // Any non-null rider is reported as "Cycling"; the rider object itself is not
            // inspected.
            if (rider == null)
            {
                eventDataCollector.WithParameterValue("sport_type", "unknown");
                return;
            }

            const string type = "Cycling";
            eventDataCollector.WithParameterValue("sport_type", type);
        }

        private void SetCommonParams()
        {
            eventDataCollector.WithParameterValue("skip", wasTrainingPartSkipped)
                              .WithParameterValue("cancelled_by_user", wasUserCanceled)
                              .WithParameterValue("started_from_tutorial", isExecutedByTutorial)
                              .WithParameterValue("event_reenter", isEventReenter)
                              .WithParameterValue("drafting_enable", isDraftingEnabled)
                              .WithParameterValue("cool_down_duration", cooldownDuration)
                              .WithParameterValue("warm_up_duration", warmupDuration)
                              .WithParameterValue("auto_pause_enabled", autoPauseEnabled)
                              .WithParameterValue("dashboard_loading_duration", dashboardLoadingDuration)
                              .WithParameterValue("ridescreen_loading_duration", screenLoadingDuration)
                              .WithParameterValue("preparing_route_timeouted", preparingRouteTimeouted)
                              .WithParameterValue("map_showed_by_user", mapShowedByUser);
        }

        private void SetTelemetryData()
        {
            // A non-negative fraction becomes a whole percent, for example 0.873 × 100 = 87.3,
            // which rounds to 87. A negative value passes through unchanged, so -1 stays -1.
            double powerRatio = powerAvailable >= 0 ? Mathf.Round((float) powerAvailable * 100f) : powerAvailable;
            eventDataCollector.WithParameterValue("power_availability", powerRatio);
        }

        private void SetTrainingData(MainTrainingActivityAnalyticsData activityAnalyticData)
        {
            eventDataCollector.WithParameterValue("training_type", ConvertType(activityAnalyticData.TrainingType))
                              .WithParameterValue("route_id", activityAnalyticData.RouteId)
                              .WithParameterValue("ghost_riders_count", Math.Max(activityAnalyticData.GhostRiderCount, 0))
                              .WithParameterValue("virtual_riders_count", Math.Max(0, activityAnalyticData.VirtualRiderCount))
                              .WithParameterValue("pause_duration", activityAnalyticData.TotalPauseTime)
                              .WithParameterValue("duration", activityAnalyticData.Time)
                              .WithParameterValue("workout_id", activityAnalyticData.WorkoutId)
                              .WithParameterValue("event_id", activityAnalyticData.EventId)
                              .WithParameterValue("instant_ride_id", activityAnalyticData.InstantRideId)
                              .WithParameterValue("late_start", activityAnalyticData.DelayedStart)
                              .WithParameterValue("activity_id", activityAnalyticData.AnalyticActivityId.ToString())
                              .WithParameterValue("completion_percent", activityAnalyticData.GetCompletePercent())
                              .WithParameterValue("reality_level", activityAnalyticData.RealityLevel)
                              .WithParameterValue("personal_best_enabled", activityAnalyticData.PersonalBestEnabled)
                              .WithParameterValue("mp_limitation", connectionLimitationStatus.ToAnalyticsValue());
        }

        private void SetFrameData(int endFrameCount, MainTrainingActivityAnalyticsData activityAnalyticData)
        {
            // Total seconds cover ride time, cooldown, warmup and pauses, truncated to int. The
            // result is average frames per second, using integer division. For example, 600 + 60 +
            // 120 + 20 = 800 s, and 48000 frames / 800 = 60.
            var trainingSecDuration = (int) (activityAnalyticData.Time + cooldownDuration + warmupDuration +
                                             activityAnalyticData.TotalPauseTime);
            if (trainingSecDuration > 0)
            {
                eventDataCollector.WithParameterValue("frame_count", (endFrameCount - startFrameCount) / trainingSecDuration);
            }
            else
            {
                // Zero or negative total duration sends 0 instead of dividing by it.
                eventDataCollector.WithParameterValue("frame_count", 0);
            }
        }
    }
}
