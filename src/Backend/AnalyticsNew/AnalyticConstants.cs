 /*
  * Gathers the string keys used for analytics: event names, event and user-property parameter
  * names, context names, A/B-test action strings and schema version tags, sorted into nested
  * static classes by purpose. The only logic is in SnowplowEvents, whose two arrays are built once
  * when that class is first used. ExclusiveEvents lists 23 event names, and AllEvents copies them
  * and appends the other three. Several strings appear under more than one member, such as
  * "app_started" in AppStartEventName and SnowplowEvents.AppStart, and "route_id" in three
  * classes. Each copy is its own constant and must be edited on its own.
  */
 using System.Collections.Generic;
 using System.Linq;
 using UnityEngine;
 
 namespace Sydenor.Backend.AnalyticsNew
 {
     /// <summary>
     /// Apart from the two arrays, every member is a const string. Const values are copied into
     /// each caller's compiled code, so a changed value reaches another assembly only when that
     /// assembly is rebuilt. Nested classes give the keys qualified names, for example
     /// AnalyticConstants.RideNext.EventName.
     /// </summary>
     public static class AnalyticConstants
     {
         #region EVENTS
 
         /// <summary>
         /// AppStartEventName, ElementDisplayEvent and InteractionEvent hold exactly the same
         /// strings as SnowplowEvents.AppStart, ElementDisplayed and Interaction. They are separate
         /// constants, so changing one member of a pair does not change the other.
         /// </summary>
         public const string AppStartEventName = "app_started";
         public const string ElementDisplayEvent = "element_displayed_event";
         public const string InteractionEvent = "interaction_event";
         public const string LowMemoryEvent = "low_memory";
         public const string PanoramaUsedEvent = "panorama_used_event";
         public const string VideoPlayerUsedEvent = "videoplayer_used";
         public const string ResumeOrRestartTimeout = "resume_or_restart_timeout";
         #endregion
 
         #region PARAMS
         
         
         // Default params
         public const string UserPropertyUserIdName = "user_sydenor_id";
         public const string UserPropertyUserTypeName = "user_type";
         public const string UserPropertyTgLoginName = "tg_login";
         public const string UserPropertyTgSubscriptionName = "tg_subscription";
         public const string EventParamAppName = "app_name";
         public const string EventParamAppVersion = "app_version";
         public const string EventParamCreatedTimeStampMicros = "created_timestamp_micros";
         public const string ClientId = "client_id";
         public const string DeviceNameParamName = "device_name";
         public const string DeviceModelParamName = "device_model";
         public const string DeviceUidParamName = "device_unique_identifier";
         public const string GraphicsUnitNameParamName = "graphics_device_name";
         public const string ProcessorTypeParamName = "processor_type";
         public const string DeviceProcessorTypeParamName = "device_processor_type";
         public const string DeviceGraphicsName = "device_graphics_name";
 
         /// <summary>
         /// "route_id" here is also the value of RideNext.RouteIdParameterName and
         /// SnowplowParams.RouteId, so all three yield the same parameter name wherever they are
         /// used.
         /// </summary>
         public const string RouteIdParamName = "route_id";
         public const string CategoryIdParamName = "category_id";
         public const string OrderByParamName = "order_by";
         public const string OrderTypeParamName = "order_type";
         public const string SportProfileParamName = "sport_profile";
 
         public const string ArFirstParamName = "ar_first";
         public const string ArOnlyParamName = "ar_only";
         /// <summary>
         /// SportTypeCycling, PanoramaModeSpectatorValue and PanoramaModeTrainingValue are
         /// internal, so only code in this assembly can reference them. Unlike the surrounding
         /// snake_case keys they hold single words, and "Cycling" keeps its capital letter, which
         /// matters to any case-sensitive comparison made against it.
         /// </summary>
         internal const string SportTypeCycling = "Cycling";
 
         // PANORAMA EVENT PARAMS
         public const string PanoramaUsedRouteIDParam = "panorama_used_route_id";
         public const string PanoramaUsedSettingParam = "panorama_used_setting";
         public const string PanoramaUsedModeParam = "panorama_used_mode";
         public const string UserChoiceId = "user_choice_id";
         public const string UserChoiceName = "user_choice_name";
         internal const string PanoramaModeSpectatorValue = "spectator";
         internal const string PanoramaModeTrainingValue = "training";
 
         // Caller params
         public const string CallerSharedParameter = "caller";
         public const string CallerBaseClassParameter = "caller_base_class";
         public const string CallerClassParameter = "caller_class";
         public const string ParentScreenParameter = "parent_screen";
 
         // Element display
         public const string ElementType = "element_type";
         public const string ElementName = "element_name";
         // Screen identifier (e.g. SOGSettingsScreen)
         public const string UiId = "ui_id";
 
         // Interaction params
         public const string InteractionId = "interaction_id";
         public const string DisplayedView = "displayed_view";
         public const string DisplayedContentId = "displayed_content_id";
         public const string CurrentPage = "current_page";
         public const string ContentId = "content_id";
         public const string InteractionElementType = "interaction_element_type";
 
         // Videoplayer used params
         public const string VideoPlayerUsedRouteIdParam = "videoplayer_used_route_id";
         public const string VideoPlayerUsedQualityParam = "videoplayer_used_quality";
         public const string VideoPlayerUsedDownloadedParam = "videoplayer_used_downloaded";
         public const string UVideoPlayerUsedSelectedOptionParam = "videoplayer_used_selected_option";
         public const string VideoPlayerUsedTypeParam = "videoplayer_used_type";
 
         // LOW MEMORY Snowplow event params
         public const string MemoryAllocatedParam = "allocated";
         public const string MemoryMonoParam = "mono";
         public const string MemoryReservedParam = "reserved";
         /// <summary>
         /// MemoryDeviceUniqueIdParam is "device_unique_id", while DeviceUidParamName above is
         /// "device_unique_identifier". The two are distinct keys, even though both name a device
         /// identifier.
         /// </summary>
         public const string MemoryDeviceUniqueIdParam = "device_unique_id";
         public const string MemorySessionCountParam = "device_session_count";
         public const string MemorySessionTimeParam = "device_session_time";
 
         
         #endregion
 
         /// <summary>
         /// SnowplowEvents repeats three of the top-level event strings and adds the rest. Its
         /// constants can be referenced in any order, but the two arrays at the end depend on
         /// declaration order, as explained on AllEvents.
         /// </summary>
         public static class SnowplowEvents
         {
             // INTERACTIONS
             public const string AppStart = "app_started";
             public const string ElementDisplayed = "element_displayed_event";
             public const string Interaction = "interaction_event";
             public const string ActivityCompleted = "activity_completed";
             public const string ActivityStartRequest = "activity_start_requested";
             public const string TutorialRideStarted = "tutorial_ride_started";
             public const string TutorialRideCompleted = "tutorial_ride_completed";
             public const string DashboardOverviewSkipped = "app_dashboard_overview_skipped";
             public const string BuyNowClicked = "buy_now_clicked";
             public const string WelcomeChallengeStarted = "welcome_challenge_task_started";
             public const string WelcomeChallengeCompleted = "welcome_challenge_task_completed";
             public const string Login = "login";
             public const string LoginFailed = "login_failed";
             public const string SignUp = "registration";
             public const string SignupFailed = "registration_failed";
         
             public const string SignupScreenViewed = "registration_form_viewed";
             public const string UserProfileSet = "user_profile_set";
             public const string UserProfileSetFailed = "user_profile_set_failed";
             public const string UserSegmentationSkipped = "segmentation_skipped";
 
             // SENSORS
             public const string SensorScan = "sensor_scan";
             public const string SensorAutoConnectionFailed = "sensor_auto_connection_failed";
             public const string SensorConnection = "sensor_connection";
             public const string SensorAutoConnection = "sensor_auto_connection";
             public const string SensorConnectionFailed = "sensor_connection_failed";
            
             // CHECKOUT
             public const string CheckOutFailed = "checkout_failed";
             public const string CheckOutSuccessful = "checkout_succesful";
             
             /// <summary>
             /// Holds 23 names: every constant in this class except AppStart, ElementDisplayed and
             /// Interaction. A new event constant appears in neither array unless it is added to
             /// this list or to the initializer of AllEvents.
             /// </summary>
             public static readonly string[] ExclusiveEvents =
             {
                 ActivityCompleted,
                 ActivityStartRequest,
                 TutorialRideStarted,
                 TutorialRideCompleted,
                 DashboardOverviewSkipped,
                 BuyNowClicked,
                 WelcomeChallengeStarted,
                 WelcomeChallengeCompleted,
                 Login,
                 LoginFailed,
                 SignUp,
                 SignupFailed,
                 SignupScreenViewed,
                 UserProfileSet,
                 UserProfileSetFailed,
                 UserSegmentationSkipped,
                 SensorScan, 
                 SensorAutoConnectionFailed,
                 SensorConnection,
                 SensorAutoConnection,
                 SensorConnectionFailed,
                 CheckOutFailed,
                 CheckOutSuccessful
             };
 
             /// <summary>
             /// Built by copying ExclusiveEvents into a List, then having the collection
             /// initializer Add three more names, then calling ToArray. The result has 26 entries
             /// with the exclusive names first. Static field initializers run in textual order, so
             /// ExclusiveEvents must stay declared above this field. If it were moved below, it
             /// would still be null here, the List constructor would throw, and the first use of
             /// SnowplowEvents would fail in its type initializer.
             /// </summary>
             public static readonly string[] AllEvents = new List<string>(ExclusiveEvents)
             {
                 AppStart,
                 ElementDisplayed,
                 Interaction
             }.ToArray();
         }
 
         #region ABTEST
 
         /// <summary>
         /// ABTesting.EventName and RideNext.EventName share a member name but hold "ab_testing"
         /// and "ride_next_interaction". An unqualified reference, for example through using
         /// static, must name the nested class to pick the right one.
         /// </summary>
         public static class ABTesting
         {
             public const string EventName = "ab_testing";
             public const string GroupParameterName = "ab_test_group";
             public const string ActionParamName = "ab_test_action";
 
             /// <summary>
             /// Nested one level deeper, so references read
             /// AnalyticConstants.ABTesting.Actions.ButtonClicked. The three JoinChallengeDialog
             /// entries differ only in their endings: join_clicked, skip_clicked and
             /// skip_timeouted.
             /// </summary>
             public static class Actions
             {
                 public const string RideNextDialogShown = "ride_next_dialog_shown";
                 public const string RideNextContinue = "ride_next_dialog_continue";
                 public const string RideNextEnd = "ride_next_dialog_end";
                 public const string RideNextContinueWithRoute = "ride_next_continue_with_recommended_route";
                 public const string RideNextEndWithRoute = "ride_next_end_with_recommended_route";
                 public const string ButtonClicked = "button_clicked";
                 
                 public const string JoinChallengeDialogJoinButtonClicked = "join_challenge_dialog_join_clicked";
                 public const string JoinChallengeDialogSkipButtonClicked = "join_challenge_dialog_skip_clicked";
                 public const string JoinChallengeDialogSkipButtonTimeouted = "join_challenge_dialog_skip_timeouted";
             }
         }
         #endregion
 
         /// <summary>
         /// Every context string ends in "_context", so none equals an event name. For example,
         /// Contexts.ActivityCompleted is "activity_completed_context" while
         /// SnowplowEvents.ActivityCompleted is "activity_completed".
         /// </summary>
         public static class Contexts
         {
             public const string ActivityCompleted = "activity_completed_context";
             public const string ActivityBase = "activity_base_context";
             public const string WelcomeChallenge = "welcome_challenge_context";
             public const string ElementContext = "app_element_context";
             public const string EventFailedContext = "event_failed_context";
             public const string SensorContextName = "sensor_context";
             public const string LoginContextName = "login_context";
             public const string UserContextName = "user_context";
             public const string CheckOutContextName = "checkout_context";
         }
         
         /// <summary>
         /// These login and signup event names are not the ones in SnowplowEvents. LoginEventName
         /// is "user_login_action" where SnowplowEvents.Login is "login", and SignupEventName is
         /// "user_signup_action" where SnowplowEvents.SignUp is "registration".
         /// </summary>
         public static class LoginSignup
         {
             public const string LoginEventName = "user_login_action";
             public const string SignupEventName = "user_signup_action";
             
             // SIGNUP
             public const string SignupSuccessParameterName = "signup_success";
             public const string SignupResultParameterName = "signup_result";
             // LOGIN
             public const string LoginTypeParameterName = "login_type";
             public const string LoginSuccessParameterName = "login_success";
             public const string LoginResultParameterName = "login_result";
         }
         
         #region RIDENEXT
 
         /// <summary>
         /// RouteIdParameterName repeats "route_id". ConfirmedParameterName and
         /// ActionTypeParameterName carry no prefix, so their keys are just "confirmed" and
         /// "action_type".
         /// </summary>
         public static class RideNext
         {
             public const string EventName = "ride_next_interaction";
             public const string ConfirmedParameterName = "confirmed";
             public const string ActionTypeParameterName = "action_type";
             public const string RouteIdParameterName = "route_id";
             public const string NextRideDialogTypeName = "ride_next_type";
         }
 
         #endregion
         
         #region Snowplow parameter names
        
         /// <summary>
         /// Member names and values do not always line up, so go by the string. TrainingType is
         /// "activity_type" and SessionId is "training_session_id". ElapsedSeconds is
         /// "elapsed_time_seconds" while SensorElapsedTime is "elapsed_time", and HourOffset holds
         /// "hour_off_set".
         /// </summary>
         public static class SnowplowParams
         {
             public const string SegmentationScreenNumber = "segmentation_screen_number";
             public const string SessionId = "training_session_id";
             public const string StartUtc = "start_utc";
             public const string HourOffset = "hour_off_set";
             public const string Phase = "phase";
             public const string TrainingType = "activity_type";
             public const string PowerSourceConnected = "power_source_connected";
             public const string WorkoutId = "workout_id";
             public const string EventId = "event_id";
             public const string PacedId = "paced_ride_id";
             public const string RouteId = "route_id";
             public const string ElapsedSeconds = "elapsed_time_seconds";
             public const string MovingTime = "moving_time_seconds";
             public const string RouteCompletion = "route_completion";
             public const string PowerAvailability = "power_availability";
             public const string VideoDisplayed = "video_displayed";
             public const string Drafting = "drafting";
             public const string GhostRidersCount = "ghost_riders_count";
             public const string VirtualRidersCount = "virtual_riders_count";
             public const string RealityLevel = "reality_level";
             public const string PinTeleportUsed = "pin_teleport_used";
             public const string MultiplayerLimitation = "mp_limitation";
             public const string LastViewedOverviewItem = "last_viewed_overview_item";
             public const string TaskId = "task_id";
             public const string TotalTasks = "total_tasks";
             public const string TaskType = "task_type";
             
             public const string ActivityId = "activity_id";
             public const string ErrorReason = "error_reason";
 
 
             public const string SensorType = "sensor_type";
             public const string SensorName = "sensor_name";
             public const string SensorConnectionInterface = "sensor_connection_interface";
             public const string SensorElapsedTime = "elapsed_time";
             public const string ProviderParamName = "provider";
             public const string AutoLoginParamName = "auto_login";
             public const string FirebaseUIDParamName = "firebase_uid";
             public const string EmailParamName = "email";
             // checkout and purchase contexts
             public const string CheckOutContextCurrencyParamName = "currency";
             public const string CheckOutContextAmountParamName = "amount";
         }
 
         #endregion
 
         #region VERSIONS
 
         /// <summary>
         /// Version tags are three numbers joined by dashes, not dots, and each member suffix
         /// repeats the digits: EventVersion102 holds "1-0-2" and Version200 holds "2-0-0". Any
         /// matching against these must use the dash form.
         /// </summary>
         public static class Versions
         {
             public const string DefaultEventVersion = "1-0-0";
             
             // context overrides
             public const string EventVersion101 = "1-0-1";
             public const string EventVersion102 = "1-0-2";
             public const string Version200 = "2-0-0";
         }
         
         #endregion
     }
 }
