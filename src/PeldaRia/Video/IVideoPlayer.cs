using UnityEngine;
using Vuplex.WebView;

namespace PeldaRia.Video
{
    /// <summary>
    /// Interface for various video players
    /// </summary>
    public interface IVideoPlayer
    {
        /// <summary>
        /// Initialized is read-only; the player itself reports when it is set up.
        /// </summary>
        bool Initialized { get; }

        // There are two ways to play back the video
        // -------------------------------------------
        // A.) Play it directly, in a possibly non-deterministic way
        // The player performs its own, non-deterministic measurement, how much time has passed.
        // This in not very sutable for training, as there is no commutication between videoplayer
        // and CRR (or other code) sending data from the rider.
        //
        // * PlayVideo, PauseVideo, and SeekTo directly control the video playback.
        // * UpdateCurrentFrame reads the number and updates CurrentFrame
        //
        // B.) Advance the video frames only if the rider has made progress on his wored
        // Here, the player becomes somewhat deterministic.
        // 
        // * PlayVideo, PauseVideo, and SeekTo don't accesses the videoplayer directly, but use stored state instead.

        float CurrentFrame { get; }
        /// <summary>
        /// CurrentFrame is a float while Seek takes a long frame, so round when seeking to the
        /// current position.
        /// </summary>
        void UpdateCurrentFrame();

        // current frame rate of the video
        float FrameRate { get; }

        // do we use opticalFlow or not
        bool HasOpticalFlow { get; }

        // speed of playing video
        // Allow unity time dependent animations in sync with other AR animations
        float PlaybackSpeed { get; }

        /// <summary>
        /// IsPaused and IsSeeking are separate flags, so both can be read independently.
        /// </summary>
        bool IsPaused { get; }
        bool IsSeeking { get; }

        // Reference to the video surface
        Renderer VideoRenderer { get; }

        // Expected number of frames in a stream (ts, m3u8)
        int StreamFrameCount { get; set; }

        // open a video at url with a approximate number of frames
        void OpenVideo(string videoUrl, int streamFramesCount);

        // Start video playback
        void Resume();

        // Pause video playback
        void Pause();

        // Set video playback speed
        bool SetPlaybackSpeed(float playbackSpeed);

        // Goto a specific video frame
        bool Seek(long frame, bool force = false);

        /// <summary>
        /// IntendedRear is settable while IsRear is read-only, so a request may not show in IsRear
        /// at once.
        /// </summary>
        bool IntendedRear { get; set; }
        bool IsRear { get; }

        /// <summary>
        /// Quality level as an int, the same type the factory takes as preferedQuality.
        /// </summary>
        int CurrentQuality { get; }
    }
}
