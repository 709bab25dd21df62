/*
 * Treats every video player type except SydenorVideoPlayer as compatible.
 */
using PeldaRia.Video;

namespace Sydenor.UI.Video
{
    public static class VideoPlayerExtension
    {
        public static bool IsCompatibleType(this VideoPlayerType thiz)
        {
            return thiz != VideoPlayerType.SydenorVideoPlayer;
        }
    }
}
