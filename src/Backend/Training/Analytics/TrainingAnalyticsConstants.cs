/*
 * Names and values for the training analytics event: the public constants are parameter keys in
 * snake_case, and the internal ones give the event name plus the string values for training type,
 * bike type and an unknown marker.
 */
namespace Sydenor.Backend.Training.Analytics
{
    public static class TrainingAnalyticsConstants
    {
        /// <summary>
        /// Type and total duration keys; the phase duration keys follow below.
        /// </summary>
        public const string TrainingTypeParamName = "training_type";
        public const string DurationParamName = "duration";

        /// <summary>
        /// Phase duration keys; the dashboard and ride screen loading values are passed in seconds
        /// to ITrainingAnalytics.
        /// </summary>
        public const string PauseDurationParamName = "pause_duration";
        public const string WarmUpDurationParamName = "warm_up_duration";
        public const string DashboardInitDurationParamName = "dashboard_loading_duration";
        public const string RideScreenInitDurationParamName = "ridescreen_loading_duration";
        public const string CoolDownDurationParamName = "cool_down_duration";

        /// <summary>
        /// Identifier, flag and count keys; those without a ParamName suffix, such as
        /// PowerAvailability, hold keys in the same snake_case form.
        /// </summary>
        public const string RouteIdParamName = "route_id";
        public const string WorkoutIdParamName = "workout_id";
        public const string EventIdParamName = "event_id";
        public const string InstantRideIdParamName = "instant_ride_id";
        public const string BikeTypeParamName = "bike_type";
        public const string SportTypeParamName = "sport_type";
        public const string CompletionPercentParamName = "completion_percent";
        public const string EventReenterParamName = "event_reenter";
        public const string StartedFromTutorialParamName = "started_from_tutorial";
        public const string SkipParamName = "skip";
        public const string LateStartParamName = "late_start";
        public const string DraftingEnableParamName = "drafting_enable";
        public const string FrameCountParamName = "frame_count";
        public const string CancelledByUserParamName = "cancelled_by_user";
        public const string ActivityCreatedParamName = "activity_created";
        public const string GhostRidersCountParamName = "ghost_riders_count";
        public const string VirtualRidersCountParamName = "virtual_riders_count";
        public const string ActivityIdParamName = "activity_id";
        public const string PowerAvailability = "power_availability";
        public const string AutoPauseEnabled = "auto_pause_enabled";
        public const string RealityLevelValueParamName = "reality_level";
        public const string PersonalBestEnabled = "personal_best_enabled";
        public const string PreparingRouteTimeoutedParamName = "preparing_route_timeouted";
        public const string MapShowedByUserParamName = "map_showed_by_user";
        public const string MPConnectionLimitation = "mp_limitation";

        /// <summary>
        /// Internal name of the analytics event itself, not a parameter key.
        /// </summary>
        internal const string EventName = "activity_record_event";
        
        /// <summary>
        /// Values for the training_type parameter, written in PascalCase, unlike the snake_case
        /// keys.
        /// </summary>
        internal const string TrainingTypeTraining = "Training";
        internal const string TrainingTypeTimeTrial = "TimeTrial";
        internal const string TrainingTypeWorkout = "Workout";
        internal const string TrainingTypeGroupRide = "GroupRide";
        internal const string TrainingTypeRace = "Race";
        internal const string TrainingTypeFtpTest = "FtpTest";
        internal const string TrainingTypeInstantRide = "InstatnRide";

        /// <summary>
        /// Values for the bike_type parameter: Road or TT.
        /// </summary>
        internal const string BikeTypeRoad = "Road";
        internal const string BikeTypeTimeTrial = "TT";
        
        /// <summary>
        /// Lower-case unknown value, separate from the PascalCase type strings.
        /// </summary>
        internal const string UnknownValue = "unknown";
    }
}
