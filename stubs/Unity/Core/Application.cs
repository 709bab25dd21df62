// Stand-in for the Unity engine: Application and the platform enums; its settings come from EngineHost.Configure.
using System;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    /// <summary>The running player: paths, platform, names, version, and the quit and log events.</summary>
    public static class Application
    {
        public delegate void LowMemoryCallback();

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static string dataPath { get; internal set; } = string.Empty;

        public static string persistentDataPath { get; internal set; } = string.Empty;

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.WindowsPlayer;

        public static string productName { get; internal set; } = string.Empty;

        public static string companyName { get; internal set; } = string.Empty;

        public static string version { get; internal set; } = string.Empty;

        public static bool isEditor => platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor;

        /// <summary>The URL the player was opened with by a deep link ("" when none).</summary>
        public static string absoluteURL => string.Empty;

        /// <summary>The language of the user interface culture of this process.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                while (!culture.IsNeutralCulture && !Equals(culture.Parent, CultureInfo.InvariantCulture))
                {
                    culture = culture.Parent;
                }
                return Enum.TryParse(culture.EnglishName, out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }

        /// <summary>NotReachable when no network interface is up, else ReachableViaLocalAreaNetwork.</summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            }
        }

        public static event Action quitting;

        public static event LowMemoryCallback lowMemory;

        public static event Action<string> deepLinkActivated;

        public static event LogCallback logMessageReceived;

        /// <summary>Logs the URL (nothing is opened: there is no browser here).</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>Asks the host to stop: behaviours get OnApplicationQuit, quitting is raised, EngineHost.QuitRequested is set.</summary>
        public static void Quit(int exitCode)
        {
            if (EngineHost.QuitRequested)
            {
                return;
            }
            EngineHost.ExitCode = exitCode;
            EngineHost.QuitRequested = true;
            PlayerLoop.BroadcastQuit();
            PlayerPrefs.SaveIfUsed();
            quitting?.Invoke();
        }

        public static void Quit() => Quit(0);

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    /// <summary>The platforms a player runs on.</summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        tvOS = 31
    }

    /// <summary>How the internet can be reached.</summary>
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    /// <summary>The languages a device can be set to (names match the English culture names).</summary>
    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hungarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Hindi = 42,
        Unknown = 43
    }
}
