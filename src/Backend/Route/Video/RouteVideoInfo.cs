/*
 * Record saved as JSON per route by the video store; Load compares RouteId with the id it was
 * asked for.
 */
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route.Video
{
    public class RouteVideoInfo
    {
        public int RouteId;
        public string Name;
        public long Size;
        public int Quality;
        public bool OpticalFlow;
        public string Url;
        [System.Obsolete] public SportFlags Sports;
    }
}
