/*
 * Exposes configuration as static properties over one shared ConfigParser, most of which query it
 * afresh on every access instead of caching. Load must run before any read. It feeds the parser,
 * in a fixed order, built-in text blocks and a decrypted bundled resource, then the ini in the
 * application data folder and, except on Android, the same-named ini in streaming assets. It then
 * logs the data folders and copies DebugMpCommon into MPCommon's Config. Many debug-only overrides
 * yield null, false or NaN in non-debug builds whatever the files contain, and Clear empties the
 * parser so Load can run again.
 */
using System;
using System.Collections.Generic;
using Editor.Sydenor.Build.Braze;
using MPCommon;
using MPCommon.Messages;
using NLog;
using Recombee.ApiClient.Util;
using Sydenor.Backend.Feature;
using Sydenor.Backend.LorvaVo;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.UI;
using UnityEngine;
using Debug = UnityEngine.Debug;
using ILogger = NLog.ILogger;

namespace Sydenor.Backend.Settings
{
    public static class AppConfig
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Used only for the version line that Load writes once loading finishes.
        /// </summary>
        private static readonly ILogger AnalyticsLog = SydenorLogger.GetLogger("Analytics");

        /// <summary>
        /// BrazeConfig is built on the first read of the BrazeConfig property rather than at type
        /// initialisation, then reused. IsDebug and Platform are captured at that first read.
        /// </summary>
        private static readonly Lazy<BrazeConfig> LazyBrazeConfig =
            new Lazy<BrazeConfig>(() => new BrazeConfig(BuildConfig.IsDebug, BuildConfig.Platform));

        public const string SydenorIniResourcesFileName = "rouvyini";

        /// <summary>
        /// Chosen once, when the type initialises: debug builds use sydenor_debug.ini and others
        /// use sydenor.ini.
        /// </summary>
        private static readonly string SydenorIniFileName = BuildConfig.IsDebug ? "sydenor_debug.ini" : "sydenor.ini";
        /// <summary>
        /// Both full paths are fixed at type initialisation. Load reads this one first and the
        /// streaming-assets one second.
        /// </summary>
        private static readonly string FileName = System.IO.Path.Combine(BuildConfig.ApplicationDataPath, SydenorIniFileName);

        private static readonly string FileNameStreaming =
            System.IO.Path.Combine(Application.streamingAssetsPath, SydenorIniFileName);

        /// <summary>
        /// The one parser behind every property below. It holds no values until Load runs, and
        /// Clear empties it again.
        /// </summary>
        private static readonly ConfigParser ConfigParser = new ConfigParser();

        // Additional space to keep free on memory drive
        // We should keep about 500 MB free on the memory drive just in case.
        public static readonly long KeepDriveSpaceBytes = BuildConfig.IsLorvavoApp ? 524288000 /*MiB*/ : 0;

        private static BuildConfig BuildConfig => BuildConfig.GetInstance();

        public static string FirebaseGoogleClientId => ConfigParser.GetValue("FirebaseGoogleClientId");
        public static string FirebaseGoogleClientSecret => ConfigParser.GetValue("FirebaseGoogleClientSecret");

        public static BrazeConfig BrazeConfig => LazyBrazeConfig.Value;

        /// <summary>
        /// Example: with the built-in DataDir = data, a normal user gets &lt;application
        /// data&gt;/data, while a B2B guest is routed through TgB2BDataDir. Path.Combine returns
        /// the configured value alone if it is an absolute path.
        /// </summary>
        public static string DataDir => TgManager.IsB2BGuest()
            ? TgB2BDataDir
            : System.IO.Path.Combine(BuildConfig.ApplicationDataPath, ConfigParser.GetValue("DataDir"));

        /// <summary>
        /// An explicit TgB2BDataDir value is used as given, without the application data prefix.
        /// Otherwise "_b2b" is appended to DataDir, giving &lt;application data&gt;/data_b2b. If
        /// DataDir is null, the C# concatenation yields just "_b2b".
        /// </summary>
        private static string TgB2BDataDir =>
            ConfigParser.GetValue("TgB2BDataDir") ??
            System.IO.Path.Combine(BuildConfig.ApplicationDataPath, ConfigParser.GetValue("DataDir") + "_b2b");

        /// <summary>
        /// Large data shares the ordinary data folder, so the B2B guest switch applies to both.
        /// </summary>
        public static string LargeDataDir => DataDir;

        /// <summary>
        /// A new Uri is built on every read of each of these four properties. A malformed value
        /// therefore throws UriFormatException in the caller, not during Load.
        /// </summary>
        public static Uri ApiUrl => new Uri(ConfigParser.GetValue("ApiUrl"));
        public static Uri ApiGatewayUrl => new Uri(ConfigParser.GetValue("ApiGatewayUrl"));
        public static Uri AppControlCompAppHubUrl => new Uri(ConfigParser.GetValue("AppControlCompAppHubUrl"));
        public static Uri TranslationDataUrl => new Uri(ConfigParser.GetValue("TranslationDataUrl"));
        /// <summary>
        /// Kept as raw text; ResolveCdnUri turns it into a Uri when needed.
        /// </summary>
        public static string CdnUrl => ConfigParser.GetValue("CdnUrl");
        public static string ForcedAssetBundlesUrl => ConfigParser.GetValue("ForcedAssetBundlesUrl");
        public static string MyWeb => ConfigParser.GetValue("MyWeb");
        public static string SydenorComUrl => ConfigParser.GetValue("SydenorComUrl");
        public static string GraphQLEndpoint => ConfigParser.GetValue("GraphQLEndpoint");
        public static string GaUrl => ConfigParser.GetValue("GaUrl");
        /// <summary>
        /// The time server (host or host:port) that events synchronise their clock with; null when
        /// not set.
        /// </summary>
        public static string NtpServer => ConfigParser.GetValue("NtpServer");

        public static bool CheckSubscription => ConfigParser.GetBoolValue("CheckSubscription");

        public static string UpdaterInstallerFileName => ConfigParser.GetValue("UpdaterInstallerFileName");
        /// <summary>
        /// The checks run in order: editor or debug-macro builds take BacktraceTokenDebug even if
        /// the dev macro is also set, dev builds take BacktraceTokenDev, and everything else takes
        /// BacktraceToken.
        /// </summary>
        public static string BacktraceToken
        {
            get
            {
                if (SystemConfig.IsEditor || SystemConfig.IsDebugBuildMacro)
                {
                    return ConfigParser.GetValue("BacktraceTokenDebug");
                }

                if (SystemConfig.IsDevBuildMacro)
                {
                    return ConfigParser.GetValue("BacktraceTokenDev");
                }

                return ConfigParser.GetValue("BacktraceToken");
            }
        }

        public static string FirebaseApiKey => ConfigParser.GetValue("FirebaseApiKey");
        public static string FirebaseStorageBucket => ConfigParser.GetValue("FirebaseStorageBucket");
        public static string FirebaseAppId => ConfigParser.GetValue("FirebaseAppId");
        public static string FirebaseProjectId => ConfigParser.GetValue("FirebaseProjectId");
        public static string RecombeeDatabaseId => ConfigParser.GetValue("RecombeeDatabaseId");
        public static string RecombeePrivateToken => ConfigParser.GetValue("RecombeePrivateToken");
        public static Region RecombeeRegion => Region.EuWest;

        public static string ZendeskUrl => ConfigParser.GetValue("ZendeskUrl");
        public static string ZendeskAppId => ConfigParser.GetValue("ZendeskAppId");
        public static string ZendeskClientId => ConfigParser.GetValue("ZendeskClientId");

        public static bool StorageNoCheckHash => ConfigParser.GetBoolValue("StorageNoCheckHash");
        public static bool StorageNiceJson  => ConfigParser.GetBoolValue("StorageNiceJson");

        public static bool AlwaysRefreshFromApi => ConfigParser.GetBoolValue("AlwaysRefreshFromApi");
        public static bool AlwaysRefreshToken => ConfigParser.GetBoolValue("AlwaysRefreshToken");
        public static bool AlwaysSchedule => ConfigParser.GetBoolValue("AlwaysSchedule");

        public static bool ShowDebugBar => ConfigParser.GetBoolValue("ShowDebugBar");

        public static string SystemLang => ConfigParser.GetValue("SystemLang");
        public static bool ForceShowOnBoarding => ConfigParser.GetBoolValue("ForceShowOnBoarding");
        public static bool ForceShowMandatoryLoading => ConfigParser.GetBoolValue("ForceShowMandatoryLoading");

        public static bool DebugDeviceAdapter => ConfigParser.GetBoolValue("DebugDeviceAdapter");
        /// <summary>
        /// Each of the three flags already includes DebugDeviceAdapter, so that one key turns this
        /// on. Setting a single BLE sub-flag such as DebugBleFtms does not.
        /// </summary>
        public static bool DebugAnyDeviceAdapter => DebugAntAdapter || DebugBleAdapter || DebugTgAdapter;

        public static bool DisableAntAdapter => ConfigParser.GetBoolValue("DisableAntAdapter");
        /// <summary>
        /// Either the umbrella DebugDeviceAdapter or the adapter's own key enables this. The Tg
        /// flag follows the same pattern.
        /// </summary>
        public static bool DebugAntAdapter => DebugDeviceAdapter || ConfigParser.GetBoolValue("DebugAntAdapter");

        /// <summary>
        /// DebugBleAll switches on DebugBleAdapter and every per-service and per-vendor BLE flag
        /// below, but not the ANT or Tg flags.
        /// </summary>
        public static bool DebugBleAll => ConfigParser.GetBoolValue("DebugBleAll");
        public static bool DebugBleAdapter => DebugDeviceAdapter || DebugBleAll || ConfigParser.GetBoolValue("DebugBleAdapter");
        public static bool DebugBleHwInterface => DebugBleAll || ConfigParser.GetBoolValue("DebugBleHwInterface");
        public static bool DebugBleDevice => DebugBleAll || ConfigParser.GetBoolValue("DebugBleDevice");
        public static bool DebugBleService => DebugBleAll || ConfigParser.GetBoolValue("DebugBleService");
        public static bool DebugBleCpService => DebugBleAll || ConfigParser.GetBoolValue("DebugBleCpService");
        public static bool DebugBleCscService => DebugBleAll || ConfigParser.GetBoolValue("DebugBleCscService");
        public static bool DebugBleFtms => DebugBleAll || ConfigParser.GetBoolValue("DebugBleFtms");
        public static bool DebugBleStages => DebugBleAll || ConfigParser.GetBoolValue("DebugBleStages");
        public static bool DebugBleTacx => DebugBleAll || ConfigParser.GetBoolValue("DebugBleTacx");
        public static bool DebugBleLorvavo => DebugBleAll || ConfigParser.GetBoolValue("DebugBleLorvavo");
        public static bool DebugBleWahoo => DebugBleAll || ConfigParser.GetBoolValue("DebugBleWahoo");
        public static bool DebugBleWattbike => DebugBleAll || ConfigParser.GetBoolValue("DebugBleWattbike");

        public static bool DisableBleAdapter => ConfigParser.GetBoolValue("DisableBleAdapter");

        public static bool DebugTgAdapter => DebugDeviceAdapter || ConfigParser.GetBoolValue("DebugTgAdapter");

        public static bool DisableTgAdapter => ConfigParser.GetBoolValue("DisableTgAdapter");

        public static bool UseTgSimulatorRun => ConfigParser.GetBoolValue("UseTgSimulatorRun");
        /// <summary>
        /// The priority lists are returned as raw strings; interpreting them is left to the
        /// callers.
        /// </summary>
        public static string BleBikeControllablePriorities =>
            ConfigParser.GetValue("BleBikeControllablePriorities");
        public static string BleBikePowerPriorities =>
            ConfigParser.GetValue("BleBikePowerPriorities");
        public static string BleBikeCadencePriorities =>
            ConfigParser.GetValue("BleBikeCadencePriorities");
        public static string BleBikeSpeedPriorities =>
            ConfigParser.GetValue("BleBikeSpeedPriorities");
        public static string BleHeartRatePriorities =>
            ConfigParser.GetValue("BleHeartRatePriorities");
        public static string BleRunControllablePriorities =>
            ConfigParser.GetValue("BleRunControllablePriorities");
        public static string BleRunPowerPriorities =>
            ConfigParser.GetValue("BleRunPowerPriorities");
        public static string BleRunCadencePriorities =>
            ConfigParser.GetValue("BleRunCadencePriorities");
        public static string BleRunSpeedPriorities =>
            ConfigParser.GetValue("BleRunSpeedPriorities");

        public static bool SetSourcesTogether => ConfigParser.GetBoolValue("SetSourcesTogether");

        public static bool DebugWebRequestManagerOperations => ConfigParser.GetBoolValue("DebugWebRequestManagerOperations");
        public static bool DebugFirebase => ConfigParser.GetBoolValue("DebugFirebase");
        public static bool DebugUserAuth => ConfigParser.GetBoolValue("DebugUserAuth");

        public static bool DebugMpCommon => ConfigParser.GetBoolValue("DebugMpCommon");
        public static string DebugMpEndpoint
        {
            get
            {
                if (!BuildConfig.IsDebug)
                {
                    return null; // in release builds can be configured only via secured config file not accessible by users
                }

                return ConfigParser.GetValue("DebugMpEndpoint");
            }
        }

        public static bool DebugNetworkController => ConfigParser.GetBoolValue("DebugNetworkController");
        public static bool DebugSignalR => ConfigParser.GetBoolValue("DebugSignalR");
        public static bool DebugApiOperation => ConfigParser.GetBoolValue("DebugApiOperation");
        public static bool DebugNetworkChecking => ConfigParser.GetBoolValue("DebugNetworkChecking");
        public static bool DebugCaching => ConfigParser.GetBoolValue("DebugCaching");
        public static bool DebugAvatar => ConfigParser.GetBoolValue("DebugAvatar");
        public static long AvatarAssetsTotalSize => ConfigParser.GetIntValue("AvatarAssetsTotalSize");
        public static bool DebugVideoPlayer => ConfigParser.GetBoolValue("DebugVideoPlayer");

        /// <summary>
        /// Non-debug builds get null rather than an empty set, so callers must check for null
        /// before iterating.
        /// </summary>
        public static SortedSet<FeatureFlag> FeatureFlags
        {
            get
            {
                if (!BuildConfig.IsDebug)
                {
                    return null; // in release builds can be configured only via secured config file not accessible by users
                }

                return ConfigParser.GetSortedSet("FeatureFlags", FeatureFlag.Unknown);
            }
        }

        /// <summary>
        /// In debug builds, a FakeCurrentVersion value replaces the real application version,
        /// including in the analytics line Load writes. Otherwise Application.version is used.
        /// </summary>
        public static string Version => FakeCurrentVersion ?? Application.version;

        public static string FakeCurrentVersion // it would be better to mock a method like GetApplicationVersion(), but let's keep it simple
        {
            get
            {
                if (!BuildConfig.IsDebug)
                {
                    return null; // only available in debug mode
                }

                return ConfigParser.GetValue("FakeCurrentVersion");
            }
        }

        public static string FakeLastRunVersion
        { // it would be better to mock a method like GetLastRunVersion(), but let's keep it simple
            get
            {
                if (!BuildConfig.IsDebug)
                {
                    return null; // only available in debug mode
                }

                return ConfigParser.GetValue("FakeLastRunVersion");
            }
        }

        public static TgLoginStatus? FakeTgLogin
        {
            get
            {
                if (!BuildConfig.IsDebug)
                {
                    return null; // in release builds can be configured only via secured config file not accessible by users
                }

                return ConfigParser.GetEnum<TgLoginStatus>("FakeTgLogin");
            }
        }
        /// <summary>
        /// The &amp;&amp; short-circuits, so non-debug builds never consult the FakeTgSubscription
        /// key and always get false.
        /// </summary>
        public static bool FakeTgSubscription => BuildConfig.IsDebug && ConfigParser.GetBoolValue("FakeTgSubscription");
        public static ConnectionLimitationStatus? FakeMultiplayerConnectionLimitation
        {
            get
            {
                if (!BuildConfig.IsDebug)
                {
                    return null; // in release builds can be configured only via secured config file not accessible by users
                }

                return ConfigParser.GetEnum<ConnectionLimitationStatus>("FakeMultiplayerConnectionLimitation");
            }
        }

        public static int EditorFps => ConfigParser.GetIntValue("EditorFps");

        /// <summary>
        /// This needs a debug build, the editor and the key together; a missing any one of them
        /// yields false.
        /// </summary>
        public static bool SimulateInAppStore => BuildConfig.IsDebug && BuildConfig.IsEditor && ConfigParser.GetBoolValue("SimulateInAppStore");

        /// <summary>
        /// NaN marks "no override", both in non-debug builds and as the fallback when the key is
        /// absent. Because NaN never equals itself, callers must test it with double.IsNaN.
        /// </summary>
        public static double CareerPointsCoefficient
        {
            get
            {
                if (!BuildConfig.IsDebug)
                {
                    return Mathf.NaN;
                }

                return ConfigParser.GetDoubleValue("CareerPointsCoefficient", Mathf.NaN);
            }
        }

        public static bool LiveSegmentsFake => BuildConfig.IsDebug && ConfigParser.GetBoolValue("LiveSegmentsFake");

        public static bool LiveSegmentsDevMode => BuildConfig.IsDebug && ConfigParser.GetBoolValue("LiveSegmentsDevMode");

        public static bool TrialChallengeDevMode => ConfigParser.GetBoolValue("TrialChallengeDevMode");

        public static int MonitoringAppFramesPerSecond => ConfigParser.GetIntValue("MonitoringAppFramesPerSecond");
        public static int MonitoringVideoFramesIgnoreGap => ConfigParser.GetIntValue("MonitoringVideoFramesIgnoreGap");

        public static bool LogHttpRequests => BuildConfig.IsDebug && ConfigParser.GetBoolValue("LogHttpRequests");

        public static PlatformType? EditorPlatformType => ConfigParser.GetEnum<PlatformType>("EditorPlatformType");

        /// <summary>
        /// Real tvOS builds qualify, and so does the editor when EditorPlatformType is TvOS. A null
        /// EditorPlatformType compares unequal to TvOS, so the editor then does not act as tvOS.
        /// </summary>
        public static bool TvOsOrEditorTvOs => BuildConfig.IsTvOs || (Application.isEditor && EditorPlatformType == PlatformType.TvOS);

        public static bool ForceSimulatorEnabledOnStartUp => BuildConfig.IsDebug && ConfigParser.GetBoolValue("ForceSimulatorEnabledOnStartUp");

        /// <summary>
        /// The external browser is ruled out on tvOS, including editor tvOS emulation, and in the
        /// Lorvavo app.
        /// </summary>
        public static bool CanUseExternalBrowser => !TvOsOrEditorTvOs && !BuildConfig.IsLorvavoApp;

        /// <summary>
        /// Each of these three passes the caller's defaultValue to GetIntValue, so different
        /// callers may use different fallbacks for the same key.
        /// </summary>
        public static int NumberOfApiCheckingAttempts(int defaultValue)
            => ConfigParser.GetIntValue("NumberOfApiCheckingAttempts", defaultValue);

        public static int NetworkReachabilityCheckingInterval(int defaultValue)
            => ConfigParser.GetIntValue("NetworkReachabilityCheckingInterval", defaultValue);

        public static int ApiCheckingInterval(int defaultValue)
            => ConfigParser.GetIntValue("ApiCheckingInterval", defaultValue);

        /// <summary>
        /// Standard relative resolution: a base ending in /v1 with "a.png" resolves to /a.png and
        /// drops v1, while a base ending in /v1/ keeps it. A relative path starting with / replaces
        /// the whole base path.
        /// </summary>
        public static Uri ResolveCdnUri(string relativeUrl)
        {
            return new Uri(new Uri(CdnUrl), relativeUrl);
        }

        public static string SnowplowEndpoint => ConfigParser.GetValue("SnowplowEndpoint");

        /// <summary>
        /// Calling this again without Clear feeds every source into the same parser once more.
        /// </summary>
        public static void Load()
        {
            // Built-in values under the Release context, among them DataDir = data, which DataDir
            // and TgB2BDataDir build on.
            ConfigParser.ParseString(
                @"
DataDir = data
ApiUrl = https://api.ridesim.example
ApiGatewayUrl = https://gateway.ridesim.example
TranslationDataUrl = https://functions.ridesim.example/ar-translations
MyWeb = https://my.ridesim.example
SydenorComUrl = https://www.ridesim.example
CdnUrl = https://cdn.ridesim.example
CheckSubscription = true
BacktraceToken = YOUR_BACKTRACE_TOKEN
BacktraceTokenDev = YOUR_BACKTRACE_DEV_TOKEN
SetSourcesTogether = true
GaUrl = https://www.google-analytics.com/mp/collect?measurement_id=YOUR_MEASUREMENT_ID&api_secret=YOUR_API_SECRET
AppControlCompAppHubUrl = https://appcontrol.ridesim.example/ar
RecombeeDatabaseId = YOUR_RECOMBEE_DATABASE_ID
RecombeePrivateToken = YOUR_RECOMBEE_PRIVATE_TOKEN
ZendeskUrl = https://support.ridesim.example
ZendeskAppId = YOUR_ZENDESK_APP_ID
ZendeskClientId = YOUR_ZENDESK_CLIENT_ID
SnowplowEndpoint = collector.ridesim.example
GraphQLEndpoint = https://graphql.ridesim.example
",

                "Release");

            ConfigParser.ParseString(
                @"
UpdaterInstallerFileName = SydenorInstaller.exe

FirebaseAppId = YOUR_FIREBASE_APP_ID
FirebaseProjectId = YOUR_FIREBASE_PROJECT_ID
FirebaseMediaStorageBucket = gs://activity-media-prod
",
                "ReleasePlatform");

            ConfigParser.ParseString(null, "MonitoringApp");
            ConfigParser.ParseString(null, "MpTestApp");

            // The bundled resource named by SydenorIniResourcesFileName is decrypted while being
            // read, after the built-in blocks.
            ConfigParser.ParseResourceFile(SydenorIniResourcesFileName, "ReleaseResource", decrypt: true);

            ConfigParser.ParseString(null, nameof(Debug));
            ConfigParser.ParseString(@"", "DebugPlatform");
            ConfigParser.ParseString(null, "MonitoringAppDebug");
            ConfigParser.ParseString(null, "MpTestAppDebug");

            // The user ini files are read last: first the one in the application data folder, then
            // the one in streaming assets.
            ConfigParser.ParseFile(FileName);
            // On Android, the streaming-assets path lies inside the application package rather
            // than being a plain file path, so it is not read.
            if (!BuildConfig.IsAndroid)
            {
                ConfigParser.ParseFile(FileNameStreaming);
            }

            // DataDir is evaluated at this point, so the logged folder already reflects the B2B
            // guest check.
            Log.Info("Config loaded");
            Log.Info("Data dir: " + DataDir);
            Log.Info("Large Data dir: " + LargeDataDir);
            AnalyticsLog.Info($"Config loaded, version:{Version}, debugEnabled: {AnalyticsLog.IsDebugEnabled}");

            // This runs after every source has been parsed, so MPCommon sees the final
            // DebugMpCommon value.
            ConfigureDependencies();
        }

        /// <summary>
        /// Runs the full Load, then parses str last under the Tests context. ConfigureDependencies
        /// is not rerun, so a DebugMpCommon set in str never reaches Config.Debug.
        /// </summary>
        internal static void LoadForTests(string str)
        {
            Load();
            ConfigParser.ParseString(str, "Tests");
        }

        private static void ConfigureDependencies()
        {
            Config.Debug = DebugMpCommon;
        }

        /// <summary>
        /// Empties the shared parser; properties read afterwards see no loaded values until Load
        /// runs again.
        /// </summary>
        internal static void Clear()
        {
            ConfigParser.Clear();
        }
    }
}
