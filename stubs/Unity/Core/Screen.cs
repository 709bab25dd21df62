// Stand-in for the Unity engine: Screen, Display, SystemInfo, Input and Cursor of a player with no window or input device (keys come from the host).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The player's screen: a size set by SetResolution (1920x1080 at start).</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static bool fullScreen { get; set; }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        public static Rect safeArea => new Rect(0f, 0f, width, height);

        /// <summary>Sets the size; root canvases that cover the screen get OnRectTransformDimensionsChange.</summary>
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            var changed = w != width || h != height;
            width = w;
            height = h;
            fullScreen = fullscreen;
            if (!changed)
            {
                return;
            }
            foreach (var go in GameObject.AllSceneObjects())
            {
                if (go.transform is RectTransform rt && ReferenceEquals(rt.parent, null) && go.GetComponent<Canvas>() != null)
                {
                    RectTransform.NotifyDimensionsChanged(rt);
                }
            }
        }
    }

    /// <summary>A screen mode.</summary>
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }
    }

    /// <summary>Values for Screen.sleepTimeout.</summary>
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>Screen orientations.</summary>
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        Landscape = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    /// <summary>A monitor; here one, the size of Screen.</summary>
    public sealed class Display
    {
        public static Display[] displays => new[] { new Display() };

        public int systemWidth => Screen.width;

        public int systemHeight => Screen.height;
    }

    /// <summary>The device the player runs on, read from this process's environment.</summary>
    public static class SystemInfo
    {
        /// <summary>A stable id of this machine and user (a hash of machine and user names).</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var sha = System.Security.Cryptography.SHA1.Create())
                {
                    var bytes = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
                }
            }
        }

        public static string deviceName => Environment.MachineName;

        public static string deviceModel => System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString();

        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return OperatingSystemFamily.Windows;
                }
                if (OperatingSystem.IsMacOS())
                {
                    return OperatingSystemFamily.MacOSX;
                }
                return OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
            }
        }

        public static int processorCount => Environment.ProcessorCount;

        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();

        /// <summary>Memory of the machine in MB.</summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        /// <summary>There is no graphics device: 0 MB.</summary>
        public static int graphicsMemorySize => 0;

        public static string graphicsDeviceName => "Null Device";

        public static int graphicsShaderLevel => 0;

        /// <summary>There is no graphics device, so no texture format is read by one.</summary>
        public static bool SupportsTextureFormat(TextureFormat format) => false;
    }

    /// <summary>Operating system families.</summary>
    public enum OperatingSystemFamily
    {
        Other = 0,
        MacOSX = 1,
        Windows = 2,
        Linux = 3
    }

    /// <summary>
    /// Keyboard, mouse and touch input: there is no input device; only the keys the host presses
    /// (EngineHost.PressKey) are seen: down and held in the next frame, up in the frame after.
    /// </summary>
    public static class Input
    {
        private static readonly List<KeyCode> pressed = new List<KeyCode>();
        private static readonly List<KeyCode> down = new List<KeyCode>();
        private static readonly List<KeyCode> up = new List<KeyCode>();

        public static bool mousePresent => false;

        public static Vector3 mousePosition => Vector3.zero;

        public static Vector2 mouseScrollDelta => Vector2.zero;

        public static int touchCount => 0;

        public static bool GetKey(KeyCode key) => down.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        public static bool GetMouseButton(int button) => false;

        public static bool GetMouseButtonDown(int button) => false;

        public static bool GetMouseButtonUp(int button) => false;

        /// <summary>As in Unity's default input settings: Return and Space are Submit, Escape is Cancel.</summary>
        public static bool GetButtonDown(string buttonName) =>
            buttonName == "Submit" ? GetKeyDown(KeyCode.Return) || GetKeyDown(KeyCode.Space) : buttonName == "Cancel" && GetKeyDown(KeyCode.Escape);

        /// <summary>As in Unity's default input settings: the arrow keys give Horizontal and Vertical (-1, 0 or 1).</summary>
        public static float GetAxis(string axisName) =>
            axisName == "Horizontal" ? Axis(KeyCode.LeftArrow, KeyCode.RightArrow) : axisName == "Vertical" ? Axis(KeyCode.DownArrow, KeyCode.UpArrow) : 0f;

        private static float Axis(KeyCode negative, KeyCode positive) => (GetKey(positive) ? 1f : 0f) - (GetKey(negative) ? 1f : 0f);

        /// <summary>Presses a key: it goes down at the start of the next frame.</summary>
        internal static void Press(KeyCode key)
        {
            pressed.Add(key);
        }

        /// <summary>At the start of a frame: the keys down in the last frame go up, the pressed ones go down.</summary>
        internal static void BeginFrame()
        {
            up.Clear();
            up.AddRange(down);
            down.Clear();
            down.AddRange(pressed);
            pressed.Clear();
        }
    }

    /// <summary>Key codes (the ones the program reads).</summary>
    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        C = 99,
        D = 100,
        H = 104,
        L = 108,
        M = 109,
        R = 114,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        PageUp = 280,
        PageDown = 281,
        F2 = 283,
        F3 = 284,
        RightAlt = 307,
        LeftAlt = 308,
        JoystickButton14 = 344
    }

    /// <summary>Kinds of on-screen keyboard.</summary>
    public enum TouchScreenKeyboardType
    {
        Default = 0,
        EmailAddress = 7,
        DecimalPad = 11
    }

    /// <summary>The mouse cursor's visibility and image.</summary>
    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static void SetCursor(Texture texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }

    /// <summary>How a cursor image is drawn.</summary>
    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }
}
