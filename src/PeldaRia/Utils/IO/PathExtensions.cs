using System.IO;

namespace PeldaRia.Utils.IO
{
    /// <summary>
    /// File path text helpers.
    /// </summary>
    public static class PathExtensions
    {
        /// <summary>
        /// The path with every '\' and '/' turned into this system's directory separator, so
        /// paths from different sources compare as text.
        /// </summary>
        public static string ReplaceDirSeparator(this string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
