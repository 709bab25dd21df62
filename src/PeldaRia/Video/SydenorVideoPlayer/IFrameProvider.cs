/*
 * Frame source contract: opens a video, reports frame size and readiness flags, creates an output
 * texture, and renders toward a settable float target frame.
 */
using UnityEngine;

namespace PeldaRia.Video.SydenorVideoPlayer
{
    public interface IFrameProvider
    {
        Vector2Int FrameSize { get; }
        bool FirstFrameRecieved { get; }
        bool NeedReset { get; }
        void OpenVideo(string videoUrl);
        bool NeedFlip { get; }
        Texture CreateOutputTexture();
        float TargetFrame { get; set; }
        Texture RenderByReference(Texture newReferenceTexture);
        void Render(Texture outputTexture);
        int FrameIndex { get; }
        float RecommendedPlaybackSpeed { get; set; }
        bool Debug { get; set; }
    }
}
