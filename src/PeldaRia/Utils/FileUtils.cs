using System.IO;

namespace PeldaRia.Utils
{
    /// <summary>
    /// File operations that treat a missing file or directory as already done (delete) or empty
    /// (read), and create the directories a written file needs.
    /// </summary>
    public static class FileUtils
    {
        public static void DeleteFile(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static void DeleteDirectory(string path, bool recursive)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                Directory.Delete(path, recursive);
            }
        }

        /// <summary>
        /// The file's text; null when the file does not exist.
        /// </summary>
        public static string ReadAllText(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static void WriteAllText(string path, string content)
        {
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(path, content);
        }
    }
}
