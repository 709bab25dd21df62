/*
 * Tracks downloaded bytes against the total. Value is their ratio, and it is 0 while the total is
 * zero or negative.
 */
namespace Sydenor.Backend.Route.Video
{
    public class RouteVideoDownloadProgress
    {
        public long DownloadedBytes;
        public long TotalBytes;

        public double Value => TotalBytes <= 0 ? 0 : (double) DownloadedBytes / TotalBytes;

        /// <summary>
        /// Builds a new object on every access, so changing one caller's copy does not affect
        /// others.
        /// </summary>
        public static RouteVideoDownloadProgress None => new RouteVideoDownloadProgress
        {
            DownloadedBytes = 0,
            TotalBytes = 0
        };
    }
}
