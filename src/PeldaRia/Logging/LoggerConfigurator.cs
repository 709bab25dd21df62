using NLog;
using NLog.Config;
using PeldaRia.Configurations;

namespace PeldaRia.Logging
{
    /// <summary>
    /// Sets up NLog for the app: every logger writes to the Unity console through the
    /// "UnityConsole" target, from Debug up in debug builds and from Info up otherwise.
    /// </summary>
    public static class LoggerConfigurator
    {
        public const string UnityConsoleTargetName = "UnityConsole";

        private static readonly object Sync = new object();
        private static bool configured;

        /// <summary>
        /// Only the first call configures; later calls keep the configuration, including targets
        /// added to it since.
        /// </summary>
        public static void Configure()
        {
            lock (Sync)
            {
                if (configured)
                {
                    return;
                }

                var config = new LoggingConfiguration();
                var console = new BackgroundUnityConsoleTarget();
                config.AddTarget(UnityConsoleTargetName, console);

                var minLevel = BuildConfig.GetInstance().IsDebug ? LogLevel.Debug : LogLevel.Info;
                config.LoggingRules.Add(new LoggingRule("*", minLevel, LogLevel.Fatal, console));

                LogManager.Configuration = config;
                configured = true;
            }
        }
    }
}
