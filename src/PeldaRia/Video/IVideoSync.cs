/*
 * Maps between route distance and video frame, and gives video speed at a distance or averaged
 * over a frame range.
 */
namespace PeldaRia.Video
{
    public interface IVideoSync
    {
        float GetVideoSpeedAtDistance(float distance);
        float LastVideoFrame { get; }
        float GetVideoFrameAtDistance(float distance);
        float GetDistanceForVideoFrame(float frame);
        float AverageVideoSpeed(float startFrame, float endFrame);
    }
}
