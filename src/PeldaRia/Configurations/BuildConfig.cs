using UnityEngine;

namespace PeldaRia.Configurations
{
    /// <summary>
    /// What this build is and where it runs: the platform comes from Unity at run time, the debug
    /// flag from <see cref="BuildConfigIni"/>, and the app variant flags are those of the main
    /// desktop and mobile app (none of the MPTT, monitoring, Gartera or Lorvavo variants).
    /// </summary>
    public class BuildConfig : IBuildConfig
    {
        private static readonly object Sync = new object();
        private static BuildConfig instance;

        /// <summary>
        /// Number of this build, appended to the app version; builds made outside the build
        /// server carry 0.
        /// </summary>
        private const string LocalBuildNumber = "0";

        private readonly bool isDebug;

        private BuildConfig()
        {
            isDebug = bool.Parse(BuildConfigIni.Debug.Trim());
        }

        public static BuildConfig GetInstance()
        {
            lock (Sync)
            {
                return instance ?? (instance = new BuildConfig());
            }
        }

        public bool IsDebug => isDebug;

        public bool IsEditor => Application.isEditor;

        /// <summary>
        /// Unity's persistent data folder of the app.
        /// </summary>
        public string ApplicationDataPath => Application.persistentDataPath;

        public string BuildNumber => LocalBuildNumber;

        public RuntimePlatform Platform => Application.platform;

        public bool IsAndroid => Platform == RuntimePlatform.Android;

        public bool IsIOs => Platform == RuntimePlatform.IPhonePlayer;

        public bool IsTvOs => Platform == RuntimePlatform.tvOS;

        public bool IsWin => Platform == RuntimePlatform.WindowsPlayer || Platform == RuntimePlatform.WindowsEditor;

        public bool IsOsx => Platform == RuntimePlatform.OSXPlayer || Platform == RuntimePlatform.OSXEditor;

        public bool IsDeploymentBuild => false;

        public bool IsMonitoringApp => false;

        public bool IsGarteraApp => false;

        public bool IsLorvavoApp => SystemConfig.IsLorvavoAppMacro;

        public bool IsMpttApp => SystemConfig.IsMpttAppMacro;
    }
}
