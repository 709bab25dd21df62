// Stand-in for RenderHeads AVPro Video (RenderHeads.Media.AVProVideo): no decoder is on this
// host, so a media player keeps its settings and playback state but never produces a frame.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo.Android
{
    /// <summary>
    /// The Android decoding API to use.
    /// </summary>
    public enum VideoApi
    {
        MediaPlayer
    }
}

namespace RenderHeads.Media.AVProVideo
{
    using RenderHeads.Media.AVProVideo.Android;

    /// <summary>
    /// Playback control of the open media.
    /// </summary>
    public interface IMediaControl
    {
        float GetCurrentTimeMs();
        void Seek(float timeMs);
        bool IsSeeking();
        bool IsPaused();
        float GetPlaybackRate();
        void SetPlaybackRate(float rate);
        void SetTextureProperties(FilterMode filterMode, TextureWrapMode wrapMode, int anisoLevel);
    }

    /// <summary>
    /// Facts about the open media.
    /// </summary>
    public interface IMediaInfo
    {
        int GetVideoWidth();
        int GetVideoHeight();
    }

    /// <summary>
    /// The decoded frames.
    /// </summary>
    public interface IMediaProducer
    {
        Texture GetTexture(int index);
        int GetTextureFrameCount();
        bool RequiresVerticalFlip();
    }

    /// <summary>
    /// A component that plays one video. Without a decoder nothing is decoded: TextureProducer is
    /// null, the video size is 0, and time stays where it was put.
    /// </summary>
    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation
        {
            AbsolutePathOrURL
        }

        public bool m_AutoOpen = true;

        private readonly PlaybackState state = new PlaybackState();

        public OptionsApple PlatformOptionsIOS { get; } = new OptionsApple();

        public OptionsApple PlatformOptionsTVOS { get; } = new OptionsApple();

        public OptionsAndroid PlatformOptionsAndroid { get; } = new OptionsAndroid();

        public IMediaControl Control => state;

        public IMediaInfo Info => state;

        public IMediaProducer TextureProducer => null;

        /// <summary>
        /// Nothing can be opened without a decoder.
        /// </summary>
        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay)
        {
            state.Reset();
            return false;
        }

        public void Play()
        {
            state.Paused = false;
        }

        public void Pause()
        {
            state.Paused = true;
        }

        public void Stop()
        {
            state.Paused = true;
        }

        public void CloseVideo()
        {
            state.Reset();
        }

        public class OptionsApple
        {
            public bool useYpCbCr420Textures = true;
        }

        public class OptionsAndroid
        {
            public VideoApi videoApi;
            public bool preferSoftwareDecoder;
        }

        private sealed class PlaybackState : IMediaControl, IMediaInfo
        {
            private float timeMs;
            private float rate = 1f;

            public bool Paused { get; set; } = true;

            public void Reset()
            {
                timeMs = 0f;
                Paused = true;
            }

            public float GetCurrentTimeMs() => timeMs;
            public void Seek(float time) => timeMs = time;
            public bool IsSeeking() => false;
            public bool IsPaused() => Paused;
            public float GetPlaybackRate() => rate;
            public void SetPlaybackRate(float value) => rate = value;

            public void SetTextureProperties(FilterMode filterMode, TextureWrapMode wrapMode, int anisoLevel)
            {
            }

            public int GetVideoWidth() => 0;
            public int GetVideoHeight() => 0;
        }
    }
}
