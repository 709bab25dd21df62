using System;
using System.IO;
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
        /// Configures the engine with its persistent data in persistentDataPath.
        /// </summary>
        public static void Configure(string persistentDataPath)
        {
            var src = Path.Combine(RepositoryRoot, "src");
            EngineHost.Configure(src, persistentDataPath, Path.Combine(src, "Resources"), RuntimePlatform.WindowsPlayer, "Program", "Sydenor", "1.0.0");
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
