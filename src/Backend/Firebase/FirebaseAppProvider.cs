/*
 * Creates the single FirebaseApp from AppConfig values and hands it to callers once initialization
 * has finished. The constructor starts InitAsync at once through an OnlyOneTask.
 * GetFirebaseAppAsync later awaits that task if it is still running, then checks the shared status
 * and app fields. Initialization tries FirebaseApp.Create first. Only on InitializationException
 * does it run the dependency check-and-fix and try once more. InitializeStatus records each stage,
 * so a failure reaches callers as a FirebaseInitException carrying the final status.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Firebase;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Firebase.Exceptions;
using Sydenor.Backend.Settings;
using Sydenor.Utils.Threading;
using PeldaRia.Logging;

namespace Sydenor.Backend.Firebase
{
    /// <summary>
    /// Provider for start any <see cref="FirebaseApp" />
    /// </summary>
    [UsedImplicitly]
    public class FirebaseAppProvider : IFirebaseAppProvider
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Returned by GetFirebaseVersion whenever the SDK version cannot be read, so the info log
        /// always has a value to print.
        /// </summary>
        private const string FirebaseVersionNotAvailable = "NA";

        /// <summary>
        /// Wraps InitAsync; the constructor starts it and GetFirebaseAppAsync waits on it, so both
        /// work on the same run.
        /// </summary>
        private readonly OnlyOneTask<bool> firebaseAppInitTask;
        private FirebaseApp firebaseApp;

        /// <summary>
        /// Debug messages need debug level on the logger and at least one of the two AppConfig
        /// debug flags.
        /// </summary>
        static bool IsDebugLoggingEnabled => Log.IsDebugEnabled && (AppConfig.DebugUserAuth || AppConfig.DebugFirebase);

        /// <summary>
        /// Shows result of inicialization
        /// </summary>
        public FirebaseInitStatus InitializeStatus { get; private set; }

        public FirebaseAppProvider()
        {
            InitializeStatus = FirebaseInitStatus.Uninitialized;

            firebaseAppInitTask = new OnlyOneTask<bool>(InitAsync);
            
            // The returned task is discarded here; GetFirebaseAppAsync is where completion is
            // awaited.
            _ = firebaseAppInitTask.GetOrInvokeAsync(CancellationToken.None);
        }

        public async Task<FirebaseApp> GetFirebaseAppAsync()
        {
            await firebaseAppInitTask.AwaitIfRunningAsync();

            // Both the status and the field must agree. A run that ended in InternalError or
            // MissingDependency leaves the status short of Initialized, so the exception below is
            // thrown with that status.
            if (CheckInit())
            {
                return firebaseApp;
            }

            throw new FirebaseInitException(InitializeStatus, $"{nameof(FirebaseApp)} cannot be initialized.");
        }

        private async Task<bool> InitAsync()
        {
            // Returns early if an app already exists, so a repeated run does not call
            // FirebaseApp.Create again.
            if (firebaseApp != null)
            {
                return true;
            }

            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Try to initialize firebase initialization");
            }

            SetNewInitStatus(FirebaseInitStatus.Initializing);

            try
            {
#pragma warning disable 618
                firebaseApp = InitializeFirebaseInternal();
#pragma warning restore 618
                SetNewInitStatus(FirebaseInitStatus.Initialized);
                return true;
            }
            catch (InitializationException e)
            {
                // Only this exception type leads to the dependency fix and retry; any other
                // exception falls to the next catch and ends as InternalError.
                Log.Warn(e, "Firebase initialization was not successful, try to fix (async)");
                return await FirebaseFallbackInit();
            }
            catch (Exception e)
            {
                SetNewInitStatus(FirebaseInitStatus.InternalError);
                Log.Error(e, "Firebase initialization was not successful, cause internal error");
            }

            // Reached only from the general catch, after the status was set to InternalError.
            return false;
        }

        private static FirebaseApp InitializeFirebaseInternal()
        {
            var app = FirebaseApp.Create(new AppOptions
            {
                ApiKey = AppConfig.FirebaseApiKey,
                AppId = AppConfig.FirebaseAppId,
                ProjectId = AppConfig.FirebaseProjectId,
                StorageBucket = AppConfig.FirebaseStorageBucket,
            });

            if (Log.IsInfoEnabled)
            {
                Log.Info("Firebase version: {Version} inicialized", GetFirebaseVersion());
            }

            return app;
        }

        private async Task<bool> FirebaseFallbackInit()
        {
            SetNewInitStatus(FirebaseInitStatus.Fixing);

            var task = FirebaseApp.CheckAndFixDependenciesAsync();

            await task;

            // Any result other than Available skips the retry and falls through to
            // MissingDependency.
            if (task.Result == DependencyStatus.Available)
            {
                if (IsDebugLoggingEnabled)
                {
                    Log.Debug("Firebase auth checking/fixing was successful, so try to new initialization");
                }

                try
                {
#pragma warning disable 618
                    firebaseApp = InitializeFirebaseInternal();
#pragma warning restore 618
                    SetNewInitStatus(FirebaseInitStatus.Initialized);

                    if (IsDebugLoggingEnabled)
                    {
                        Log.Debug("New initialization was successful");
                    }

                    return true;
                }
                catch (Exception e)
                {
                    Log.Error(e, "New initialization was not successful");
                }
            }
            else
            {
                Log.Error("Firebase auth checking/fixing was not successful");
            }

            // Reached when dependencies are unavailable or when the retry itself threw, so both
            // cases end as MissingDependency.
            SetNewInitStatus(FirebaseInitStatus.MissingDependency);

            return false;
        }
        

        private bool CheckInit()
        {
            return InitializeStatus == FirebaseInitStatus.Initialized && firebaseApp != null;
        }

        private void SetNewInitStatus(FirebaseInitStatus newStatus)
        {
            InitializeStatus = newStatus;
        }

        private static string GetFirebaseVersion()
        {
            try
            {
                // The version is read by reflection from a type in the Firebase assembly. A
                // missing type, a missing property, a null or empty value, or any exception each
                // yield the NA constant.
                var type = typeof(FirebaseApp).Assembly.GetType("Firebase.VersionInfo");
                if (type == null)
                {
                    return FirebaseVersionNotAvailable;
                }

                var result = (string)type
                    .GetProperty(
                        "SdkVersion",
                        BindingFlags.Public | BindingFlags.Static)
                    ?.GetValue(
                        null,
                        BindingFlags.Static |
                        BindingFlags.Public |
                        BindingFlags.GetProperty,
                        null,
                        null,
                        CultureInfo.InvariantCulture);

                return string.IsNullOrEmpty(result)
                    ? FirebaseVersionNotAvailable
                    : result;
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Firebase version cannot be detected");
                return FirebaseVersionNotAvailable;
            }
        }
    }
}
