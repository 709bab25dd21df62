/*
 * Fluent collector for a video-player-used analytics event: route id, quality, player preference,
 * player type and whether the video was downloaded, then sent with SendAsync.
 */
using Sydenor.Backend.Settings;
using Sydenor.UI.Video;
using System.Threading.Tasks;
using UnityEngine;

namespace Sydenor.UI.RemoteAnalytics
{
    public interface IVideoPlayerUsedEventDataCollector
    {
        IVideoPlayerUsedEventDataCollector WithRoutId(int routeId);
        IVideoPlayerUsedEventDataCollector WithVideoQuality(int quality);
        IVideoPlayerUsedEventDataCollector WithPlayerPreferences(VideoPlayerPreference pref);
        IVideoPlayerUsedEventDataCollector WithVideoPlayerType(VideoPlayerType type);
        IVideoPlayerUsedEventDataCollector WithDownloadedVideo(bool wasDownloaded);
        Task SendAsync();
    }
}
