using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// Plays the engine for a test as the example does: a Windows player whose data folder is the
    /// program's src/ folder.
    /// </summary>
    internal static class TestEngine
    {
        /// <summary>
        /// The repository's root folder, the one holding src/Program.csproj.
        /// </summary>
        public static string RepositoryRoot { get; } = FindRepositoryRoot();

        /// <summary>
        /// Configures the engine with its persistent data in persistentDataPath, as a player (Windows
        /// unless given) that has not been asked to quit (an earlier test may have quit the engine).
        /// </summary>
        public static void Configure(string persistentDataPath, RuntimePlatform platform = RuntimePlatform.WindowsPlayer)
        {
            var src = Path.Combine(RepositoryRoot, "src");
            EngineHost.Configure(src, persistentDataPath, Path.Combine(src, "Resources"), platform, "Program", "Sydenor", "1.0.0");
            typeof(EngineHost).GetProperty(nameof(EngineHost.QuitRequested)).SetValue(null, false);
        }

        /// <summary>
        /// Runs frames on this thread, the program's main thread, until the task ends, as the
        /// program's continuations run there.
        /// </summary>
        public static T Run<T>(Task<T> task)
        {
            Run((Task)task);
            return task.Result;
        }

        public static void Run(Task task)
        {
            while (!task.IsCompleted)
            {
                EngineHost.Frame();
                Thread.Sleep(5);
            }
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs frames until done holds, for 30 seconds at the most; false when the time ran out.
        /// </summary>
        public static bool RunUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(30))
                {
                    return false;
                }
                EngineHost.Frame();
                Thread.Sleep(10);
            }
            return true;
        }

        private static string FindRepositoryRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src", "Program.csproj")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}
