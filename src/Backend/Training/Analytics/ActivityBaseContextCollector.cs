/*
 * Builds the analytics context named "activity_base_context" by writing one named parameter per
 * fluent call into the inherited DataCollector. Init hands the supplied collector to base.Init and
 * then tags the context with four event names and the version string "2-0-0". Each With method
 * stores one value and returns the same instance, so calls can be chained. WithSettings fills the
 * route, event, session, workout, paced-ride and activity-type values in one pass from a
 * TrainingPrepareSettingsData. The activity type takes two steps: the settings are first
 * classified into an AnalyticTrainingType, which is then turned into the string stored under
 * "activity_type".
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.Activity;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Utils.Training;

namespace Sydenor.Backend.Training.Analytics
{
    [UsedImplicitly]
    public class ActivityBaseContextCollector : BaseGenericAnalyticsContextDataCollector
    {
        public override string ContextName => "activity_base_context";

        public override void Init(AnalyticsNew.IAnalyticContextDataCollector contextDataCollector)
        {
            base.Init(contextDataCollector);
            DataCollector
                .WithApplyFor("activity_start_requested")
                .WithApplyFor("activity_completed")
                .WithApplyFor("tutorial_ride_started")
                .WithApplyFor("tutorial_ride_completed")
                .WithVersion("2-0-0");
        }

        public ActivityBaseContextCollector WithSessionId(Guid sessionId)
        {
            // The Guid is stored as a string in its default hyphenated form, not as a Guid value.
            DataCollector.WithParameterValue("training_session_id", sessionId.ToString());
            return this;
        }

        public ActivityBaseContextCollector WithStartUtc(DateTime dt)
        {
            // The DateTime is passed on as given; nothing here converts it to UTC or checks its
            // Kind.
            DataCollector.WithParameterValue("start_utc", dt);
            return this;
        }

        public ActivityBaseContextCollector WithHourOffset(int hourOffset)
        {
            DataCollector.WithParameterValue("hour_off_set", hourOffset);
            return this;
        }

        public ActivityBaseContextCollector WithTrainingType(AnalyticTrainingType trainingType)
        {
            // Goes through Convert to the private string overload, so callers can only set one of
            // the mapped names.
            return WithTrainingType(Convert(trainingType));
        }

        public ActivityBaseContextCollector WithPowerSource(bool hasPowerSource)
        {
            DataCollector.WithParameterValue("power_source_connected", hasPowerSource);
            return this;
        }

        public ActivityBaseContextCollector WithRouteId(int routeId)
        {
            DataCollector.WithParameterValue("route_id", routeId);
            return this;
        }

        public ActivityBaseContextCollector WithWorkoutId(int? workoutId)
        {
            DataCollector.WithParameterValue("workout_id", workoutId);
            return this;
        }

        public ActivityBaseContextCollector WithEventId(int? eventId)
        {
            DataCollector.WithParameterValue("event_id", eventId);
            return this;
        }

        public ActivityBaseContextCollector WithPacedId(int? pacedId)
        {
            DataCollector.WithParameterValue("paced_ride_id", pacedId);
            return this;
        }

        private ActivityBaseContextCollector WithTrainingType(string trainingType)
        {
            DataCollector.WithParameterValue("activity_type", trainingType);
            return this;
        }

        /// <summary>
        /// Maps each enum case to its analytics string. InstantRide is reported as "pacedRide", and
        /// both Training and any unlisted value fall back to "route".
        /// </summary>
        private static string Convert(AnalyticTrainingType trainingType)
        {
            switch (trainingType)
            {
                case AnalyticTrainingType.Workout:
                    return "workout";

                case AnalyticTrainingType.FtpTest:
                    return "workoutFtpTest";
                case AnalyticTrainingType.GroupRide:
                    return "groupRide";
                case AnalyticTrainingType.InstantRide:
                    return "pacedRide";
                case AnalyticTrainingType.Race:
                    return "race";
                case AnalyticTrainingType.TimeTrial:
                    return "routeTimetrial";
                case AnalyticTrainingType.Training:
                    return "route";
                case AnalyticTrainingType.FreeRide:
                    return "freeride";
                default:
                    return "route";
            }
        }

        public ActivityBaseContextCollector WithSettings(TrainingPrepareSettingsData settings)
        {
            // EventData?.Id and InstantRideInfo?.Id give null when there is no event or instant
            // ride, and a WorkoutId of 0 is sent as null. For example, WorkoutId 0 with no event
            // writes null for both workout_id and event_id. The activity type is derived from the
            // same settings by ConvertTrainingType.
            WithRouteId(settings.RouteId)
                .WithEventId(settings.EventData?.Id)
                .WithSessionId(settings.SessionId)
                .WithWorkoutId(settings.WorkoutId == 0 ? (int?)null : settings.WorkoutId)
                .WithPacedId(settings.InstantRideInfo?.Id)
                .WithTrainingType(ConvertTrainingType(settings));

            return this;
        }

        /// <summary>
        /// The checks run in priority order and the first match wins. A race or group-ride event
        /// outranks a workout, a workout outranks an FTP test, and RaceMode outranks WatchMode. For
        /// example, WorkoutId 5 with TargetFtp 200 yields Workout, not FtpTest. Settings with none
        /// of these set yield Training, which Convert writes as "route".
        /// </summary>
        private static AnalyticTrainingType ConvertTrainingType(TrainingPrepareSettingsData settings)
        {
            // An event of any other type does not return here and falls through to the remaining
            // checks.
            if (settings.EventData != null)
            {
                if (settings.EventData.Type == Event.EventType.Race) return AnalyticTrainingType.Race;
                if (settings.EventData.Type == Event.EventType.GroupRide) return AnalyticTrainingType.GroupRide;
            }

            if (settings.WorkoutId > 0) return AnalyticTrainingType.Workout;

            if (settings.TargetFtp > 0) return AnalyticTrainingType.FtpTest;

            if (settings.InstantRideInfo != null) return AnalyticTrainingType.InstantRide;

            if (settings.RaceMode) return AnalyticTrainingType.TimeTrial;

            if (settings.WatchMode) return AnalyticTrainingType.FreeRide;

            return AnalyticTrainingType.Training;
        }
    }
}
