using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Sydenor.UI;
using Sydenor.UI.Common;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Plays Unity's part for the program: reads the settings, creates the start scene's objects with
    /// the fields the scene sets, runs the [RuntimeInitializeOnLoadMethod] methods of every load stage
    /// in the player's order and then frames until the program quits or Ctrl+C is pressed. Keys
    /// pressed in its terminal are pressed in the program (not when its input is redirected, nor in
    /// a background job).
    /// Arguments are the program's command line, e.g. a deep link.
    /// Settings (environment variables): PROGRAM_DATA_DIR (the app's data folder), PROGRAM_PLATFORM
    /// (a RuntimePlatform name), PROGRAM_PRODUCT, PROGRAM_COMPANY, PROGRAM_VERSION, PROGRAM_FRAMES
    /// (stop after this many frames; 0 runs until told to quit).
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var srcDir = FindSourceFolder();
            var dataDir = Setting("PROGRAM_DATA_DIR", Path.Combine(Path.GetTempPath(), "program-data"));
            var platform = Enum.Parse<RuntimePlatform>(Setting("PROGRAM_PLATFORM", nameof(RuntimePlatform.WindowsPlayer)));
            var frames = int.Parse(Setting("PROGRAM_FRAMES", "0"));

            EngineHost.Configure(srcDir, dataDir, Path.Combine(srcDir, "Resources"), platform,
                Setting("PROGRAM_PRODUCT", "Program"), Setting("PROGRAM_COMPANY", "Sydenor"), Setting("PROGRAM_VERSION", "1.0.0"));

            var cancelled = false;
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                cancelled = true;
            };

            var programAssembly = typeof(UIControllerPreloader).Assembly;
            EngineHost.RunRuntimeInitializeMethods(programAssembly, RuntimeInitializeLoadType.SubsystemRegistration);
            EngineHost.RunRuntimeInitializeMethods(programAssembly, RuntimeInitializeLoadType.AfterAssembliesLoaded);
            EngineHost.RunRuntimeInitializeMethods(programAssembly, RuntimeInitializeLoadType.BeforeSplashScreen);
            EngineHost.RunRuntimeInitializeMethods(programAssembly, RuntimeInitializeLoadType.BeforeSceneLoad);
            CreateStartScene();
            EngineHost.RunRuntimeInitializeMethods(programAssembly, RuntimeInitializeLoadType.AfterSceneLoad);

            for (var frame = 0; !EngineHost.QuitRequested && !cancelled && (frames == 0 || frame < frames); frame++)
            {
                while (!Console.IsInputRedirected && InForeground() && Console.KeyAvailable)
                {
                    EngineHost.PressKey(KeyCodeOf(Console.ReadKey(true).Key));
                }
                EngineHost.Frame();
                Thread.Sleep(16);
            }

            if (!EngineHost.QuitRequested)
            {
                Application.Quit();
            }
            return EngineHost.ExitCode;
        }

        /// <summary>
        /// The start scene: a camera, an event system, a canvas (with its scaler, which scales with
        /// the screen size) holding the splash's background, logo and text, and the preloader
        /// whose serialized fields point at them. The object stays inactive while its fields are
        /// set, so Awake sees them, as in a loaded scene.
        /// </summary>
        private static void CreateStartScene()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            new GameObject("EventSystem").AddComponent<EventSystem>();

            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<MyCanvasScaler>().uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvas.AddComponent<GraphicRaycaster>();
            var background = new GameObject("Background", typeof(RectTransform)).AddComponent<Image>();
            background.transform.SetParent(canvas.transform, false);
            var logo = new GameObject("Logo", typeof(RectTransform)).AddComponent<Image>();
            logo.transform.SetParent(canvas.transform, false);
            var text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            text.transform.SetParent(canvas.transform, false);

            var preloaderObject = new GameObject("UIControllerPreloader");
            preloaderObject.SetActive(false);
            var preloader = preloaderObject.AddComponent<UIControllerPreloader>();
            SetField(preloader, "gameObjectToPlaceUIController", canvas);
            SetField(preloader, "background", background);
            SetField(preloader, "logo", logo);
            SetField(preloader, "text", text);
            SetField(preloader, "fadeDuration", 0.5f);
            SetField(preloader, "delay", 0.2f);
            SetField(preloader, "minimumLogoDelay", 1f);
            preloaderObject.SetActive(true);
        }

        /// <summary>
        /// The Unity key code of a key pressed in the terminal: the key of the same name, Return for
        /// Enter, Space for the space bar, Alpha0-9 for the digits; None for a key with no such code.
        /// </summary>
        private static KeyCode KeyCodeOf(ConsoleKey key)
        {
            return key switch
            {
                ConsoleKey.Enter => KeyCode.Return,
                ConsoleKey.Spacebar => KeyCode.Space,
                >= ConsoleKey.D0 and <= ConsoleKey.D9 => KeyCode.Alpha0 + (key - ConsoleKey.D0),
                _ => Enum.TryParse<KeyCode>(key.ToString(), out var code) ? code : KeyCode.None
            };
        }

        /// <summary>
        /// True where the program may read keys from its terminal: on Windows, or when its process
        /// group is the terminal's foreground one (a background job that sets the terminal up for
        /// reading keys is stopped).
        /// </summary>
        private static bool InForeground() => OperatingSystem.IsWindows() || tcgetpgrp(0) == getpgrp();

        [DllImport("libc")]
        private static extern int tcgetpgrp(int fd);

        [DllImport("libc")]
        private static extern int getpgrp();

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>
        /// The program's src/ folder, which holds Resources and StreamingAssets as a player's data
        /// folder does.
        /// </summary>
        private static string FindSourceFolder()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "src", "Program.csproj")))
            {
                dir = dir.Parent;
            }
            return dir == null ? AppContext.BaseDirectory : Path.Combine(dir.FullName, "src");
        }
    }
}
