/*
 * Sets up error reporting once per process. It routes unobserved task exceptions into the log and
 * starts the Backtrace client, whose NLog target forwards Info and above. It tags reports with
 * build and user attributes, and on tvOS it forwards a native crash left by the previous run. The
 * constructor runs these steps in an order that matters, because later steps use the client
 * created earlier. When Backtrace is not started, user metadata calls are ignored and logging
 * keeps its existing NLog setup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Backtrace.Unity;
using Backtrace.Unity.Model;
using Backtrace.Unity.Types;
using NLog;
using NLog.Config;
using Sydenor.Backend.Settings;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils;
using UnityEngine;
using ILogger = NLog.ILogger;

namespace Sydenor.Backend.Logging
{
    public class LoggingManager : ILoggingManager
    {
        public const string TaskSchedulerUnhandledException = "TaskScheduler UnhandledException";

        private ILogger log;
        private BacktraceClient backtraceClient;
        private bool initialized;
        private IBuildConfig buildConfig;


        public LoggingManager(IBuildConfig config)
        {
            Init(config);
        }

        private void Init(IBuildConfig config)
        {
            // Keeps a second Init from subscribing the unobserved-exception handler twice.
            if (initialized)
            {
                return;
            }

            initialized = true;

            buildConfig = config;
            log = SydenorLogger.GetLogger(typeof(LoggingManager));
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            InitClients();
            // Runs after InitClients, because the crash is sent only when backtraceClient already
            // exists.
            HandlePreviousCrashTvOs();
        }

        public void SetUser(string username, string userId, String email)
        {
            SetUserMetadata("username", username);
            SetUserMetadata("userId", userId);
            SetUserMetadata("userEmail", email);
        }

        public void SetUserMetadata(string key, string value)
        {
            // The client is null for MPTT builds or when no token is configured, and these
            // attributes are then dropped.
            if (backtraceClient != null)
            {
                backtraceClient.SetAttributes(new Dictionary<string, string>
                {
                    {key, value}
                });
            }
        }

        private void InitClients()
        {
            backtraceClient = InitializeBacktrace();
            SetUserMetadata("deploy", buildConfig.IsDeploymentBuild ? "YES" : "NO");
            SetUserMetadata("monitoring", buildConfig.IsMonitoringApp ? "YES" : "NO");
        }

        private BacktraceClient InitializeBacktrace()
        {
            // MPTT builds skip Backtrace entirely, before the token is read.
            if (buildConfig.IsMpttApp) return null;

            if (backtraceClient != null)
            {
                throw new InvalidOperationException("BacktraceClient can be initialized only once");
            }

            string token = AppConfig.BacktraceToken;

            if (string.IsNullOrEmpty(token))
            {
                log.Info("Unable to initialize Backtrace, token missing");
                return null;
            }

            var config = ScriptableObject.CreateInstance<BacktraceConfiguration>();
            config.ServerUrl = $"https://submit.backtrace.io/sydenor/{token}/json";
            config.Sampling = 1.0;
            config.ReportPerMin = 0; // unlimited
            config.HandleUnhandledExceptions = true;
            config.CreateDatabase = true;
            config.Enabled = true;
            // Reports are buffered on disk under the app data directory, and crashes from the last
            // run are sent at the next start. At most 100 records are kept, and each carries the
            // last 30 log lines.
            config.DatabasePath = AppConfig.DataDir + "/" + "backtrace" + "/";
            config.SendUnhandledGameCrashesOnGameStartup = true;
            config.NumberOfLogs = 30;
            config.DeduplicationStrategy = DeduplicationStrategy.Default | DeduplicationStrategy.Classifier | DeduplicationStrategy.Message;
            config.PerformanceStatistics = true;
            config.MaxRecordCount = 100;

            var result = BacktraceClient.Initialize(config);
            // BacktraceFilter.ClientSkipReport decides for each report whether to drop it before
            // sending.
            result.SkipReport = BacktraceFilter.ClientSkipReport;

            ReconfigureNlogWithBacktrace(result, buildConfig);

            // Once Backtrace is active, an existing UnityConsole target of this type is switched
            // off; the as-cast leaves targets of other types untouched.
            var target = LogManager.Configuration.FindTargetByName("UnityConsole") as BackgroundUnityConsoleTarget;
            if (target != null)
            {
                target.Disabled = true;
            }

            return result;
        }

        private static void ReconfigureNlogWithBacktrace(BacktraceClient client, IBuildConfig buildConfig)
        {
            var t = new BacktraceTarget(client, buildConfig);
            LogManager.Configuration.AddTarget("Backtrace", t);

            // Matches every logger name at levels Info through Fatal; Reload and
            // ReconfigExistingLoggers make loggers created before this point use the new target
            // too.
            var rule = new LoggingRule("*", LogLevel.Info, LogLevel.Fatal, t);

            LogManager.Configuration.LoggingRules.Add(rule);
            LogManager.Configuration.Reload();
            LogManager.ReconfigExistingLoggers();
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Each inner exception of the aggregate is logged separately through the Exception
            // overload, one level deep.
            foreach (var inner in e.Exception.InnerExceptions)
            {
                TaskScheduler_UnobservedTaskException(sender, inner);
            }
        }

        private void TaskScheduler_UnobservedTaskException(object sender, Exception ex)
        {
            // An ObjectDisposedException whose message mentions MobileAuthenticatedStream is
            // logged as a warning with its text only. Every other exception is logged as an error
            // together with the exception object. Both levels reach the Backtrace target.
            if (ex is ObjectDisposedException && ex.Message != null && ex.Message.Contains("MobileAuthenticatedStream"))
            {
                log.Warn(TaskSchedulerUnhandledException + ": " + ex.StrictToString());
            }
            else
            {
                log.Error(ex, TaskSchedulerUnhandledException + ": " + ex.StrictToString());
            }
        }

        private void HandlePreviousCrashTvOs()
        {
            if (!buildConfig.IsTvOs)
                return;

            var report = CrashReport.lastReport;
            if (report == null)
                return;

            // Removing the stored reports makes the same crash be reported only once.
            CrashReport.RemoveAll();

            log.Error("TVOS native crash occurred");

            if (backtraceClient != null)
            {
                // The native crash text travels as the error.nativetext attribute of a
                // message-only report.
                var bReport = new BacktraceReport("TVOS native crash occurred", new Dictionary<string, string> { { "error.nativetext", report.text } });
                backtraceClient.Send(bReport);
            }
        }
    }
}
