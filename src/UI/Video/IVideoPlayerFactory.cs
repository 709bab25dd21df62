/*
 * Resolves a player preference to a player type and creates an IVideoPlayer on a game object at a
 * preferred quality.
 */
using Sydenor.Backend.Settings;
using PeldaRia.UI.ListView;
using PeldaRia.Video;
using PeldaRia.Video.FFmpeg;
using UnityEngine;

namespace Sydenor.UI.Video
{
    public interface IVideoPlayerFactory
    {
        VideoPlayerType ResolvePlayerPreference(VideoPlayerPreference playerPref);
        IVideoPlayer CreatePlayer(VideoPlayerPreference playerPref, GameObject gameObject, int preferedQuality);
    }
}
