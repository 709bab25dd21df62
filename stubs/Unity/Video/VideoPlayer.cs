// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine): holds the settings and reports the playback clock;
// Prepare reads the clip's frame rate from its MP4 header (a file, or over HTTP for an http URL); nothing is
// decoded, so no frames arrive and the video's size stays 0.
using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;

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
    /// Plays a video from a URL: Prepare marks it ready and reads its frame rate, Play runs the clock
    /// at the playback speed, Pause holds it, Stop resets it, and setting frame reports the seek completed.
    /// </summary>
    public class VideoPlayer : Behaviour
    {
        private static readonly HttpClient Http = new HttpClient();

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

        /// <summary>Frames per second of the prepared clip's video track; 0 when its header can't be read.</summary>
        public float frameRate { get; private set; }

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
            if (isPrepared)
            {
                frameRate = ReadFrameRate(videoUrl);
            }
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

        /// <summary>
        /// The frame rate in an MP4 clip's header: the video track's samples (stts) over their
        /// duration in the track's time scale (mdhd); 0 when the clip can't be read or has no video track.
        /// </summary>
        private static float ReadFrameRate(string url)
        {
            byte[] clip;
            try
            {
                clip = url.StartsWith("http://", StringComparison.Ordinal) || url.StartsWith("https://", StringComparison.Ordinal)
                    ? Http.GetByteArrayAsync(url).GetAwaiter().GetResult()
                    : File.ReadAllBytes(url);
            }
            catch (Exception e) when (e is IOException || e is HttpRequestException)
            {
                return 0;
            }

            for (var boxes = Child(clip, "moov"); boxes.Length >= 8; boxes = boxes.Slice(BoxSize(boxes)))
            {
                var mdia = BoxType(boxes) == "trak" ? Child(Contents(boxes), "mdia") : ReadOnlySpan<byte>.Empty;
                if (mdia.IsEmpty || Encoding.ASCII.GetString(Child(mdia, "hdlr").Slice(8, 4)) != "vide")
                {
                    continue;
                }

                var mdhd = Child(mdia, "mdhd");
                var timeScale = BinaryPrimitives.ReadUInt32BigEndian(mdhd.Slice(mdhd[0] == 1 ? 20 : 12));
                var stts = Child(Child(Child(mdia, "minf"), "stbl"), "stts");
                double samples = 0, duration = 0;
                for (var entry = stts.Slice(8); entry.Length >= 8; entry = entry.Slice(8))
                {
                    var count = BinaryPrimitives.ReadUInt32BigEndian(entry);
                    samples += count;
                    duration += (double)count * BinaryPrimitives.ReadUInt32BigEndian(entry.Slice(4));
                }

                return (float)(samples * timeScale / duration);
            }

            return 0;
        }

        private static int BoxSize(ReadOnlySpan<byte> boxes) => (int)BinaryPrimitives.ReadUInt32BigEndian(boxes);

        private static string BoxType(ReadOnlySpan<byte> boxes) => Encoding.ASCII.GetString(boxes.Slice(4, 4));

        private static ReadOnlySpan<byte> Contents(ReadOnlySpan<byte> boxes) => boxes.Slice(8, BoxSize(boxes) - 8);

        /// <summary>The contents of the first box of that type among the boxes; empty when there is none.</summary>
        private static ReadOnlySpan<byte> Child(ReadOnlySpan<byte> boxes, string type)
        {
            for (; boxes.Length >= 8; boxes = boxes.Slice(BoxSize(boxes)))
            {
                if (BoxType(boxes) == type)
                {
                    return Contents(boxes);
                }
            }

            return ReadOnlySpan<byte>.Empty;
        }
    }
}
