using UnityEngine;

namespace PeldaRia.Configurations
{
    /// <summary>
    /// Compile-time switches of the build, readable without an instance. This build defines none
    /// of them, as a release player of the main app: no MPTT or Lorvavo variant, no dev or debug
    /// build.
    /// </summary>
    public static class SystemConfig
    {
        public const bool IsMpttAppMacro = false;

        public const bool IsLorvavoAppMacro = false;

        public const bool IsDevBuildMacro = false;

        public const bool IsDebugBuildMacro = false;

        /// <summary>
        /// A development build of any kind (dev or debug switch).
        /// </summary>
        public static bool IsDev => IsDevBuildMacro || IsDebugBuildMacro;

        public static bool IsEditor => Application.isEditor;

        /// <summary>
        /// Unity's persistent data folder of the app.
        /// </summary>
        public static string ApplicationDataPath => Application.persistentDataPath;
    }
}
