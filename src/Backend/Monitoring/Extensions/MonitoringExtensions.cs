/*
 * Maps route video download states to the three labels used in monitoring, and lets a route video
 * manager answer for a route id that may be null.
 */
using System;
using Sydenor.Backend.Route.Video;

namespace Sydenor.Backend.Monitoring.Extensions
{
    public static class RouteVideoDownloadStatusExtension
    {
        public static string ToMonitoringString(this RouteVideoDownloadStatus status)
        {
            // Cancelling, cancelled and failed downloads report the same label as no download,
            // while pausing and paused still count as downloading. Any value not listed here
            // throws ArgumentOutOfRangeException.
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                case RouteVideoDownloadStatus.Cancelling:
                case RouteVideoDownloadStatus.Cancelled:
                case RouteVideoDownloadStatus.Failed:
                    return "novideo";
                
                case RouteVideoDownloadStatus.Running:
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Paused:
                    return "downloading";
                
                case RouteVideoDownloadStatus.Done:
                    return "downloaded";
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }
    }

    public static class RouteVideoManagerExtension
    {
        public static RouteVideoDownloadStatus GetVideoDownloadStatus(this RouteVideoManager manager, int? routeId)
        {
            // A null route id returns None without asking the manager, and ToMonitoringString then
            // reports "novideo".
            return routeId == null
                ? RouteVideoDownloadStatus.None
                : manager.GetVideoDownloadStatus(routeId.Value);
        }
    }
}
