// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine): holds the settings and reports the playback clock;
// nothing is decoded, so no frames arrive and the video's size and frame rate stay 0.
using System.Diagnostics;

namespace UnityEngine.Video
{
    /// <summary>Where the audio goes.</summary>
    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct,
        APIOnly
    }

    /// <summary>Where the frames are drawn.</summary>
    public enum VideoRenderMode
    {
        CameraFarPlane,
        CameraNearPlane,
        RenderTexture,
        MaterialOverride,
        APIOnly
    }

    /// <summary>
    /// Plays a video from a URL: Prepare marks it ready, Play runs the clock at the playback speed,
    /// Pause holds it, Stop resets it, and setting frame reports the seek completed.
    /// </summary>
    public class VideoPlayer : Behaviour
    {
        /// <summary>Called for the player alone.</summary>
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>Called with an error message.</summary>
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        /// <summary>Called with the index of a frame that is ready.</summary>
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        private readonly Stopwatch playClock = new Stopwatch();
        private double clockAtPlay;
        private float speed = 1f;
        private string videoUrl;

        public event FrameReadyEventHandler frameReady;

        public event EventHandler seekCompleted;

        public event ErrorEventHandler errorReceived;

        public bool playOnAwake { get; set; } = true;

        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;

        public ushort controlledAudioTrackCount { get; set; }

        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;

        public bool sendFrameReadyEvents { get; set; }

        public RenderTexture targetTexture { get; set; }

        /// <summary>Setting a new URL drops the preparation and stops playback.</summary>
        public string url
        {
            get => videoUrl;
            set
            {
                videoUrl = value;
                Stop();
            }
        }

        public bool isPrepared { get; private set; }

        public bool isPlaying => playClock.IsRunning;

        public bool isPaused { get; private set; } = true;

        public uint width => 0;

        public uint height => 0;

        public float frameRate => 0;

        /// <summary>Seconds of playback: time played so far times the playback speed.</summary>
        public double clockTime => clockAtPlay + playClock.Elapsed.TotalSeconds * speed;

        public float playbackSpeed
        {
            get => speed;
            set
            {
                clockAtPlay = clockTime;
                if (playClock.IsRunning)
                {
                    playClock.Restart();
                }
                else
                {
                    playClock.Reset();
                }

                speed = value;
            }
        }

        /// <summary>The frame at the clock: -1, as the frame rate is not known; setting it reports the seek completed.</summary>
        public long frame
        {
            get => -1;
            set => seekCompleted?.Invoke(this);
        }

        public void Prepare()
        {
            isPrepared = !string.IsNullOrEmpty(videoUrl);
        }

        public void Play()
        {
            if (!isPrepared)
            {
                Prepare();
            }

            isPaused = false;
            playClock.Start();
        }

        public void Pause()
        {
            isPaused = true;
            playClock.Stop();
        }

        public void Stop()
        {
            isPrepared = false;
            isPaused = true;
            playClock.Reset();
            clockAtPlay = 0;
        }
    }
}
