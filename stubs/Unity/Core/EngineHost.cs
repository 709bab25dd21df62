// Stand-in for the Unity engine: EngineHost, the host side of the stand-in (no such class exists in Unity).
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host side of the Unity stand-in: what the real engine does around the program, for the program that
    /// plays the engine (the example console program).
    /// <list type="number">
    /// <item>Configure(...) once, on the thread that will run frames: sets Application's paths, platform, names and
    /// version and Resources' folder, and installs the main-thread SynchronizationContext on that thread.</item>
    /// <item>RunRuntimeInitializeMethods(assembly, when) for each load stage: calls the static methods marked
    /// [RuntimeInitializeOnLoadMethod] with that stage.</item>
    /// <item>Create the start scene's GameObjects (new GameObject, AddComponent, set fields).</item>
    /// <item>Call Frame() in a loop until QuitRequested (set by Application.Quit, which also raises Application.quitting).</item>
    /// </list>
    /// </summary>
    public static class EngineHost
    {
        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The exit code given to Application.Quit.</summary>
        public static int ExitCode { get; internal set; }

        /// <summary>
        /// Sets what Application reports and where Resources.Load reads from, and makes the calling thread the main
        /// thread (its SynchronizationContext runs posted work in Frame). persistentDataPath is created if missing.
        /// </summary>
        public static void Configure(string dataPath, string persistentDataPath, string resourcesPath, RuntimePlatform platform, string productName, string companyName, string version)
        {
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistentDataPath;
            Application.platform = platform;
            Application.productName = productName;
            Application.companyName = companyName;
            Application.version = version;
            Directory.CreateDirectory(persistentDataPath);
            Resources.Folder = resourcesPath;
            UnitySynchronizationContext.Install();
        }

        /// <summary>Calls the static methods of <paramref name="assembly"/> marked [RuntimeInitializeOnLoadMethod] for the stage <paramref name="when"/>.</summary>
        public static void RunRuntimeInitializeMethods(Assembly assembly, RuntimeInitializeLoadType when)
        {
            foreach (var type in assembly.GetTypes())
            {
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attribute != null && attribute.loadType == when && method.GetParameters().Length == 0 && !method.ContainsGenericParameters)
                    {
                        try
                        {
                            method.Invoke(null, null);
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogException(e.InnerException ?? e);
                        }
                    }
                }
            }
        }

        /// <summary>Presses a key, as the player reports a key press: down (and held) in the next frame, up in the frame after.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.Press(key);
        }

        /// <summary>Runs one frame on the calling (main) thread, advancing Time by the real time since the last frame.</summary>
        public static void Frame()
        {
            PlayerLoop.Run();
        }
    }

    /// <summary>The load stages at which [RuntimeInitializeOnLoadMethod] methods run.</summary>
    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        SubsystemRegistration = 4
    }

    /// <summary>Marks a static method the engine calls at a load stage.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute()
        {
            loadType = RuntimeInitializeLoadType.AfterSceneLoad;
        }

        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
            this.loadType = loadType;
        }

        public RuntimeInitializeLoadType loadType { get; }
    }
}
