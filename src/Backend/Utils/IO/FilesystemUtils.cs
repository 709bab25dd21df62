using System;
using System.IO;

namespace Sydenor.Backend.Utils.IO
{
    /// <summary>
    /// File system helpers for the app's data directories.
    /// </summary>
    public static class FilesystemUtils
    {
        private const string ErrorFileExtension = ".bak";

        /// <summary>
        /// Creates the directories a file path needs.
        /// </summary>
        public static void EnsureDirsForFile(string filePath)
        {
            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Free bytes on the drive holding the path, less the bytes to keep free; never negative.
        /// </summary>
        public static long GetFreeSpace(string path, long keepFreeBytes = 0)
        {
            var root = Path.GetPathRoot(Path.GetFullPath(path));
            var free = new DriveInfo(root).AvailableFreeSpace - keepFreeBytes;
            return Math.Max(0, free);
        }

        /// <summary>
        /// Moves a broken file aside to "{path}.bak", replacing an older one, so it can be looked at
        /// later while the path reads as absent.
        /// </summary>
        public static void MoveErrorFileToBak(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }
            File.Copy(filePath, filePath + ErrorFileExtension, true);
            File.Delete(filePath);
        }
    }
}
