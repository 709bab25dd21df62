/*
 * Player kinds: UnityVideoPlayer pinned to 0, the others 1 and 2.
 */
namespace Sydenor.UI.Video
{
    public enum VideoPlayerType
    {
        UnityVideoPlayer = 0,
        AvProVideoPlayer,
        SydenorVideoPlayer
    }
}
