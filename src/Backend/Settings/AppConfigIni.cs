/*
 * Holds app settings as INI-style text constants, one key = value pair per line, grouped into a
 * shared Release block and a ReleasePlatform block; the Debug, monitoring and test variants hold
 * no settings text.
 */
namespace Sydenor.Backend.Settings
{
    internal static class AppConfigIni
    {
        /// <summary>
        /// Verbatim literal: line breaks are kept, so each setting sits on its own line and the
        /// text begins and ends with an empty line.
        /// </summary>
        public const string Release = @"
DataDir = data
ApiUrl = https://api.trainingapp.example
ApiGatewayUrl = https://gateway.trainingapp.example
TranslationDataUrl = https://translations.trainingapp.example/ar-translations
MyWeb = https://my.trainingapp.example
SydenorComUrl = https://trainingapp.example
CdnUrl = https://cdn.trainingapp.example
CheckSubscription = true
BacktraceToken = YOUR_BACKTRACE_TOKEN
BacktraceTokenDev = YOUR_BACKTRACE_TOKEN_DEV
SetSourcesTogether = true
GaUrl = https://www.google-analytics.com/mp/collect?measurement_id=YOUR_MEASUREMENT_ID&api_secret=YOUR_API_SECRET
AppControlCompAppHubUrl = https://appcontrol.trainingapp.example/ar
RecombeeDatabaseId = YOUR_RECOMBEE_DATABASE_ID
RecombeePrivateToken = YOUR_RECOMBEE_PRIVATE_TOKEN
ZendeskUrl = https://support.trainingapp.example
ZendeskAppId = YOUR_ZENDESK_APP_ID
ZendeskClientId = YOUR_ZENDESK_CLIENT_ID
SnowplowEndpoint = collector.trainingapp.example
GraphQLEndpoint = https://graphql.trainingapp.example
";
        /// <summary>
        /// Null constants, so these variants supply no settings text.
        /// </summary>
        public const string MonitoringApp = null;
        public const string MpTestApp = null;

        public const string Debug = null;
        public const string DebugPlatform = "";
        public const string MonitoringAppDebug = null;
        public const string MpTestAppDebug = null;

        /// <summary>
        /// Same key = value format, holding platform-level keys.
        /// </summary>
        public const string ReleasePlatform = @"
UpdaterInstallerFileName = SydenorInstaller.exe

FirebaseAppId = YOUR_FIREBASE_APP_ID
FirebaseProjectId = YOUR_FIREBASE_PROJECT_ID
FirebaseMediaStorageBucket = gs://activity-media-prod
";
    }
}
