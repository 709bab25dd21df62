/*
 * Supplies the Braze SDK settings for one build, chosen by the development-build flag and the
 * target RuntimePlatform, both fixed in the constructor. Only the API key, endpoint, logging,
 * debug event and trigger intervals depend on those inputs, and every other property returns a
 * constant. The authentication-failure and in-app message settings share one Unity object name,
 * each with its own callback method name.
 */
using UnityEngine;

namespace Editor.Sydenor.Build.Braze
{
    public class BrazeConfig
    {
        /// <summary>
        /// Development keys, one for each platform family that ApiKey picks from.
        /// </summary>
        private const string BrazeApiKeyIOSDev = "YOUR_BRAZE_IOS_DEV_API_KEY";
        private const string BrazeApiKeyAndroidDev = "YOUR_BRAZE_ANDROID_DEV_API_KEY";
        private const string BrazeApiKeyWrappedWebDev = "YOUR_BRAZE_WRAPPED_WEB_DEV_API_KEY";

        // Endpoint URL is common for all DEV PROD projects
        private const string BrazeSDKEndpointDev = "sdk.fra-01.braze.eu";

        /// <summary>
        /// Seconds. Both MinTriggerInterval and AndroidTriggerActionMinimumTimeSeconds read this
        /// value in development builds.
        /// </summary>
        private const int BrazeMinTriggerIntervalDev = 5;
        /// <summary>
        /// Exposed through BrazeDebugPanelCustomEvent, and only in development builds.
        /// </summary>
        private const string DebugPanelCustomEvent = "sydenor_app_test_event1";

        private const string BrazeApiKeyIOSProd = "YOUR_BRAZE_IOS_PROD_API_KEY";
        private const string BrazeApiKeyAndroidProd = "YOUR_BRAZE_ANDROID_PROD_API_KEY";
        private const string BrazeApiKeyWrappedWebProd = "YOUR_BRAZE_WRAPPED_WEB_PROD_API_KEY";

        // Endpoint URL is common for all PROD and DEV projects
        private const string BrazeSDKEndpointProd = "sdk.fra-01.braze.eu";

        /// <summary>
        /// Release counterpart of BrazeMinTriggerIntervalDev. Changing either constant changes both
        /// trigger properties together, so they cannot drift apart.
        /// </summary>
        private const int BrazeMinTriggerIntervalProd = 30;

        public BrazeConfig(bool isDevelopmentBuild, RuntimePlatform platform)
        {
            this.isDevelopmentBuild = isDevelopmentBuild;
            this.platform = platform;
        }

        public string ApiKey
        {
            get
            {
                // iOS and Android each get their own key, while macOS and Windows players and
                // editors share the wrapped web key. Any other platform, such as WebGLPlayer or
                // LinuxPlayer, falls to default and gets null, which leaves no key for that build.
                switch (platform)
                {
                    case RuntimePlatform.IPhonePlayer:
                        return isDevelopmentBuild ? BrazeApiKeyIOSDev : BrazeApiKeyIOSProd;
                    case RuntimePlatform.Android:
                        return isDevelopmentBuild ? BrazeApiKeyAndroidDev : BrazeApiKeyAndroidProd;
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                        return isDevelopmentBuild ? BrazeApiKeyWrappedWebDev : BrazeApiKeyWrappedWebProd;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Both constants hold the same host, so the build flag does not change the result.
        /// </summary>
        public string SdkEndpoint => isDevelopmentBuild ? BrazeSDKEndpointDev : BrazeSDKEndpointProd;

        public bool SdkAuthenticationEnabled => false;

        /// <summary>
        /// Reads the same GameObjectName as InAppMessageGameObjectName, so renaming that constant
        /// moves both callbacks at once.
        /// </summary>
        public string SdkAuthenticationFailureGameObjectName => GameObjectName;

        public string SdkAuthenticationFailureCallbackMethodName => "SdkAuthenticationFailureCallback";

        /// <summary>
        /// Development builds get "0", while release builds get an empty string instead of another
        /// level.
        /// </summary>
        public string LogLevel => isDevelopmentBuild
            ? "0"
            : string.Empty;

        /// <summary>
        /// Depends on the build flag alone, like LogLevel and BrazeDebugPanelCustomEvent, so
        /// release builds turn logging off.
        /// </summary>
        public bool EnableLogging => isDevelopmentBuild;

        public string BrazeDebugPanelCustomEvent => isDevelopmentBuild
            ? DebugPanelCustomEvent
            : string.Empty;

        /// <summary>
        /// Development builds use 5 seconds and release builds 30, as the Android trigger minimum
        /// below does.
        /// </summary>
        public int MinTriggerInterval => isDevelopmentBuild
            ? BrazeMinTriggerIntervalDev
            : BrazeMinTriggerIntervalProd;

        public bool AndroidDeviceObjectWhitelistEnabled => false;

        public string AndroidDeviceObjectWhitelist => string.Empty;

        public string PushReceivedGameObjectName => string.Empty;

        public string PushReceivedCallbackMethodName => string.Empty;

        public string PushOpenedGameObjectName => string.Empty;

        public string PushOpenedCallbackMethodName => string.Empty;

        public string AndroidPushDeletedGameObjectName => string.Empty;

        public string AndroidPushDeletedCallbackMethodName => string.Empty;

        public bool AndroidFirebaseCloudMessagingRegistrationEnabled => false;

        public string AndroidFirebaseCloudMessagingSenderId => string.Empty;

        public bool AndroidAdmRegistrationEnabled => false;

        public bool AndroidPushNotificationHtmlRenderingEnabled => false;

        public bool AndroidHandlePushDeepLinksAutomatically => true;

        /// <summary>
        /// Passed on exactly as written, as a string, and nothing here parses it.
        /// </summary>
        public string AndroidPushDefaultNotificationAccentColor => "0xFF0011BB";

        public string AndroidPushDefaultNotificationChannelName => string.Empty;

        public string AndroidPushDefaultNotificationChannelDescription => string.Empty;

        public string AndroidPushSmallNotificationIcon => string.Empty;

        public string AndroidPushLargeNotificationIcon => string.Empty;

        public bool AndroidPushNotificationDelayedSendingEnabled => true;

        public bool IOSIntegratesPush => false;

        public bool IOSDisableAutomaticPushRegistration => false;

        public bool IOSDisableProvisionalAuth => true;

        public bool IOSDisableAutomaticPushCapability => true;

        public bool IOSPushIsBackgroundEnabled => false;

        public string InAppMessageGameObjectName => GameObjectName;

        public string InAppMessageCallbackMethodName => "InAppMessageReceivedCallback";

        public bool DisplayInAppMessagesAutomatically => false;

        public int AndroidTriggerActionMinimumTimeSeconds => isDevelopmentBuild
            ? BrazeMinTriggerIntervalDev
            : BrazeMinTriggerIntervalProd;

        public string IOSFeedGameObjectName => string.Empty;

        public string IOSFeedCallbackMethodName => string.Empty;

        public string ContentCardsGameObjectName => string.Empty;

        public string ContentCardsCallbackMethodName => string.Empty;

        public bool AndroidContentCardsUnreadVisualIndicatorEnabled => true;

        /// <summary>
        /// Given as the string "2" rather than an int, unlike the trigger intervals above.
        /// </summary>
        public string AndroidSessionTimeoutSeconds => "2";

        public bool AndroidLocationCollectionEnabled => false;

        public bool AndroidGeofencesEnabled => false;

        public bool AndroidAutomaticGeofenceRequestsEnabled => true;

        /// <summary>
        /// The one Unity object name used by the authentication-failure and in-app message callback
        /// settings.
        /// </summary>
        private const string GameObjectName = "BrazeMobileCallback";

        /// <summary>
        /// Along with platform, the only state the class holds. It is set once in the constructor,
        /// so every property returns the same value for the object's whole lifetime.
        /// </summary>
        private readonly bool isDevelopmentBuild;

        private readonly RuntimePlatform platform;
    }
}
