/*
 * Plays a video through Unity's VideoPlayer into two render textures that take turns as the decode
 * target, and hands both to a material on a child plane so its shader can blend or warp from the
 * previous frame to the current one. The textures are created in LateUpdate once the player is
 * prepared. They are released on stop or disable, which makes Initialized false and starts that
 * cycle again. Seeks are throttled to one per second and abandoned after two seconds, and a forced
 * seek that arrives during a seek is parked and replayed later. Frame numbers at or past
 * StreamFrameCount form a rear range that is mapped back by subtracting StreamFrameCount.
 */
using UnityEngine;
using UnityEngine.Video;
using System;
using PeldaRia.UI.Controller;

namespace PeldaRia.Video
{
    public class UnityVideoPlayer : MonoBehaviourWithLog, IVideoPlayer
    {
        #region Shader Properties

        /// <summary>
        /// Property IDs are looked up once when the type loads, so the material calls made each
        /// frame avoid string lookups.
        /// </summary>
        private struct ShaderID
        {
            public static int previousFrame = Shader.PropertyToID("_PreviousFrame");
            public static int currentFrame = Shader.PropertyToID("_CurrentFrame");
            public static int displacement = Shader.PropertyToID("_MaxDisplacement");
            public static int shift = Shader.PropertyToID("_Shift");
            public static int flip = Shader.PropertyToID("_Flip");
            public static int videoResolution = Shader.PropertyToID("_VideoResolution");
            public static int textureResolution = Shader.PropertyToID("_TextureResolution");
            public static int screenResolution = Shader.PropertyToID("_ScreenResolution");
        }

        private struct ShaderKeyword
        {
            public static string interpolate = "INTERPOLATE";
            public static string useFlow = "USE_FLOW";
        }

        /// <summary>
        /// videoResolution is the display size chosen from the decoded width in VideoPrepareAction,
        /// and textureResolution is the decoded size; the USE_FLOW keyword can be enabled only when
        /// the two differ.
        /// </summary>
        private Vector2Int videoResolution = Vector2Int.zero;
        private Vector2Int textureResolution = Vector2Int.zero;

        #endregion

        /// <summary>
        /// Serves as FrameRate until VideoPrepareAction reads the prepared player's own rate.
        /// </summary>
        private const float DefaultFps = 29.97f;

        private VideoPlayer videoPlayer;

        private int displacement = 0;
        private bool interpolate = false;
        private bool useFlow = false;

        private RenderTexture currentTexture, previousTexture;
        /// <summary>
        /// When true, the newest decoded frame is in previousTexture; when false, it is in
        /// currentTexture. frameReady flips it after each frame, and LateUpdate binds the textures
        /// according to it.
        /// </summary>
        private bool switchBuffer = false;

        /// <summary>
        /// Index of the last frame reported by frameReady; StopVideo sets it to -1.
        /// </summary>
        private long frameIndex = 0;

        /// <summary>
        /// Counts the frames received since the last seek completed; Seek resets it to 0, and
        /// frameReady increments it only while no seek runs.
        /// </summary>
        private long afterSeekRecievedFrames;
        private bool seeking = false;
        private bool intendedRear = false;
        /// <summary>
        /// The requested pause state. frameReady applies it once a seek has settled, because Pause
        /// leaves the player running during a seek.
        /// </summary>
        private bool shouldBePaused = true;

        /// <summary>
        /// Holds a forced seek that came in while another seek was running. -1 means none is
        /// pending, and it runs once seekCompleted fires or the seek times out, and is retried
        /// while the one-second throttle refuses it.
        /// </summary>
        private long forceSeekFrame = -1;

        /// <summary>
        /// Starts at MinValue so the first Seek passes the one-second throttle.
        /// </summary>
        private DateTime lastSeek = DateTime.MinValue;

        #region MonoBehaviourMessages

        private void Awake()
        {
            // Frame-ready events are required for the buffer swap in VideoPlayer_frameReady; audio
            // is turned off here and again in VideoPrepareAction.
            videoPlayer = gameObject.AddComponent<VideoPlayer>();
            videoPlayer.playOnAwake = false;
            videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
            videoPlayer.sendFrameReadyEvents = true;
            videoPlayer.frameReady += VideoPlayer_frameReady;
            videoPlayer.seekCompleted += VideoPlayer_seekCompleted;
            videoPlayer.errorReceived += VideoPlayer_errorReceived;
            videoPlayer.renderMode = VideoRenderMode.RenderTexture;

            GameObject o = GameObject.CreatePrimitive(PrimitiveType.Plane);
            o.name = "VideoMesh";
            o.layer = 9;
            Destroy(o.GetComponent<MeshCollider>());
            VideoRenderer = o.GetComponent<MeshRenderer>();
            o.transform.parent = transform;
            // The material is a new instance owned by this component and is destroyed in
            // OnDestroy.
            VideoRenderer.material = new Material(Shader.Find("Sydenor/FrameInterpolation"));
        }

        private void OnDisable()
        {
            // Releasing the textures makes Initialized false, so the next LateUpdate recreates
            // them once the player is prepared.
            ReleaseRenderTextrures();
        }

        private void OnDestroy()
        {
            Destroy(VideoRenderer.material);
        }

        #endregion

        public bool Initialized
        {
            get
            {
                return currentTexture != null && previousTexture != null;
            }
        }

        public void UpdateCurrentFrame()
        {
        }

        private float LocalCurrentFrame
        {
            get
            {
                // Uses the player clock for a sub-frame position while it runs and is at most two
                // frames ahead of the last decoded frame, and falls back to frameIndex otherwise.
                // Example: clockTime 2.0 s at 30 fps gives 60; with frameIndex 59, Shift is 1, so
                // 60 is returned.
                return videoPlayer.clockTime > 0 && Shift <= 2 
                        ? (float)videoPlayer.clockTime * FrameRate 
                        : frameIndex;
            }
        }

        /// <summary>
        /// Current frame playing next by the player. Last frame for stream.
        /// </summary>
        public float CurrentFrame
        {
            get
            {
                var localFrame = LocalCurrentFrame;
                // Example: with StreamFrameCount 1000, a local frame of 1250 gives 250, the same
                // position counted within the rear range.
                return localFrame >= StreamFrameCount 
                    ? localFrame - StreamFrameCount // Loop video
                    : localFrame;
            }
        }

        public bool HasOpticalFlow { get; private set; }

        public float PlaybackSpeed
        {
            get
            {
                return videoPlayer.playbackSpeed;
            }
        }

        public float FrameRate { get; private set; } = DefaultFps;


        public Renderer VideoRenderer { get; private set; }

        public bool IsPaused
        {
            get
            {
                return shouldBePaused;
            }
        }

        public bool IsSeeking
        {
            get
            {
                return seeking;
            }
        }

        private float Shift
        {
            get
            {
                // Positive when the clock is ahead of the last decoded frame; LateUpdate clamps it
                // to 0..1 and passes it to the shader as the blend position.
                return (float)(videoPlayer.clockTime * FrameRate) - frameIndex;
            }
        }

        private bool Interpolate
        {
            get
            {
                return interpolate;
            }
            set
            {
                if (interpolate != value)
                {
                    interpolate = value;
                    SetShaderKeywords();
                }
            }
        }

        private bool UseFlow
        {
            get
            {
                return useFlow;
            }
            set
            {
                if (useFlow != value)
                {
                    useFlow = value;
                    SetShaderKeywords();
                }
            }
        }

        public float FrameOffset => 0;

        public bool IntendedRear
        {
            get
            {
                return intendedRear;
            }
            set
            {
                // Changing the range re-seeks, with force, to the same stream position; Seek adds
                // StreamFrameCount when the new value is true, and a seek already running queues
                // it instead.
                if (intendedRear != value)
                {
                    intendedRear = value;
                    Seek((int)CurrentFrame, true);
                }
            }
        }

        public bool IsRear
        {
            get
            {
                return LocalCurrentFrame >= StreamFrameCount;
            }
        }

        public int StreamFrameCount { get; set; }

        public int CurrentQuality
        {
            get
            {
                // Reports the display height, for example 720 for a source 1688 pixels wide.
                return videoResolution.y;
            }
        }


        #region VideoPlayer control

        public void OpenVideo(string videoUrl, int streamFramesCount)
        {
            // Stopping releases the textures, so new ones sized for the new source are made after
            // Prepare finishes.
            StreamFrameCount = streamFramesCount;
            StopVideo();
            this.videoPlayer.url = videoUrl;
            this.videoPlayer.Prepare();
        }

        public void Pause()
        {
            // During a seek the player keeps running; shouldBePaused is applied later in
            // VideoPlayer_frameReady.
            if (!seeking)
            {
                videoPlayer.Pause();
            }
            shouldBePaused = true;
        }

        public void Resume()
        {
            videoPlayer.Play();
            shouldBePaused = false;
        }

        public void StopVideo()
        {
            videoPlayer.Stop();
            // With frameIndex at -1 and the textures released, LocalCurrentFrame and Initialized
            // show no video until new frames arrive.
            frameIndex = -1;
            ReleaseRenderTextrures();
        }

        public bool SetPlaybackSpeed(float playbackSpeed)
        {
            // Returns false and leaves the speed unchanged while seeking or when the value is
            // already set; VideoPlayerControl uses the result to decide whether a change took
            // effect.
            if (videoPlayer.playbackSpeed != playbackSpeed && !seeking)
            {
                videoPlayer.playbackSpeed = playbackSpeed;
                return true;
            }

            return false;
        }

        public bool Seek(long frame, bool force = false)
        {
            // A forced seek that comes in while another seek runs is queued without the rear
            // offset, because replaying it through Seek adds it.
            if (seeking)
            {
                if (force)
                {
                    forceSeekFrame = frame;
                }
                return false;
            }

            // The offset goes onto the requested frame before throttling.
            if (IntendedRear)
            {
                frame += StreamFrameCount;
            }

            // At most one seek starts per second. A refused call returns false without queuing, so
            // only callers that keep forceSeekFrame set will retry it.
            var howLong = DateTime.UtcNow.Subtract(lastSeek);

            if (howLong.TotalSeconds < 1)
                return false;

            // The counter restarts and the speed returns to 1 so that frames after the seek are
            // counted from zero and the first of them is blitted; a paused player is started so
            // that it decodes.
            afterSeekRecievedFrames = 0;
            videoPlayer.playbackSpeed = 1;
            if (videoPlayer.isPaused)
            {
                videoPlayer.Play();
            }
            seeking = true;
            lastSeek = DateTime.UtcNow;

            log.Info($"Perform seek to frame = {frame} time = {TimeSpan.FromSeconds(frame / FrameRate)}");
            // Setting frame starts the asynchronous seek, which ends in VideoPlayer_seekCompleted
            // or in the timeout in LateUpdate.
            videoPlayer.frame = frame;
            return true;
        }

        #endregion

        private void Initialize()
        {
            if (Initialized)
                return;

            // Size and frame rate are valid only after Prepare completes, so LateUpdate keeps
            // calling this method until then.
            if (!videoPlayer.isPrepared)
                return;

            int width = (int)videoPlayer.width;
            int height = (int)videoPlayer.height;

            // Create textures
            currentTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32)
            {
                antiAliasing = 1,
                autoGenerateMips = false,
                useMipMap = false
            };

            previousTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32)
            {
                antiAliasing = 1,
                autoGenerateMips = false,
                useMipMap = false
            };
            currentTexture.Create();
            previousTexture.Create();

            // Decoding starts into previousTexture with switchBuffer false, so after the first
            // frame the handler targets currentTexture and sets switchBuffer to true.
            videoPlayer.targetTexture = previousTexture;
            switchBuffer = false;

            textureResolution = new Vector2Int(width, height);

            // Do all preparing stuff here
            VideoPrepareAction();

            // VideoPrepareAction must run first because it sets the videoResolution and
            // displacement used here; the screen size is read only once per initialization.
            VideoRenderer.material.SetVector(ShaderID.textureResolution, new Vector2(width, height));
            VideoRenderer.material.SetVector(ShaderID.videoResolution, new Vector2(videoResolution.x, videoResolution.y));
            VideoRenderer.material.SetVector(ShaderID.screenResolution, new Vector2(Screen.width, Screen.height));
            VideoRenderer.material.SetInt(ShaderID.displacement, displacement);
        }

        private void LateUpdate()
        {
            if (!Initialized)
            {
                Initialize();
                return;
            }

            if (seeking)
            {
                // A seek with no seekCompleted after two seconds is abandoned. The queued forced
                // seek starts then, because lastSeek is over two seconds old and the throttle lets
                // it through, and it is cleared afterwards.
                var howLong = DateTime.UtcNow.Subtract(lastSeek);

                if (howLong.TotalSeconds > 2)
                {
                    seeking = false;
                    if (forceSeekFrame >= 0)
                    {
                        Seek(forceSeekFrame);
                        forceSeekFrame = -1;
                    }
                    log.Info("Seeking timeout...");
                }
            }
            else if (forceSeekFrame >= 0 && Seek(forceSeekFrame))
            {
                // Cleared only when Seek accepts the frame, so a throttled forced seek is retried
                // on each LateUpdate.
                forceSeekFrame = -1;
            }

            float time = Shift;

            // Blending is used only when playback is slower than normal and the clock is less than
            // two frames past the decoded frame. The optical-flow keyword also needs the display
            // and texture sizes to differ. Example: a Shift of 1.4 sends 1.
            if (Interpolate && time < 2.0f && PlaybackSpeed < 1.0f)
            {
                UseFlow = videoResolution != textureResolution;

                time = Mathf.Clamp01(time);
                VideoRenderer.material.SetFloat(ShaderID.shift, Mathf.Clamp01(time));
            }
            else
            {
                UseFlow = false;
            }

            // The texture holding the newest decoded frame is bound as the current frame and the
            // other texture as the previous frame.
            VideoRenderer.material.SetTexture(ShaderID.currentFrame, switchBuffer ? previousTexture : currentTexture);
            VideoRenderer.material.SetTexture(ShaderID.previousFrame, switchBuffer ? currentTexture : previousTexture);
        }

        // If the player is prepared you may call this method
        // to play video.
        private void VideoPrepareAction()
        {
            videoPlayer.controlledAudioTrackCount = 0;
            videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
            // The source frame rate replaces DefaultFps; the frame and time conversions in Seek
            // and in the clock properties use it.
            FrameRate = (float)videoPlayer.frameRate;

            // Scale image by title
            if (videoPlayer.width == 854 + 834) // 720p
            {
                // Known decoded widths map to a smaller display size and a flow displacement; for
                // example, 854 + 834 = 1688 pixels maps to 1280x720 with displacement 40.
                videoResolution = new Vector2Int(1280, 720);
                displacement = 40;
                HasOpticalFlow = true;
            }
            else if (videoPlayer.width == 1264 + 1264) // 1080p
            {
                videoResolution = new Vector2Int(1920, 1080);
                displacement = 64;
                HasOpticalFlow = true;
            }
            else if (videoPlayer.width == 1688 + 1684) // 1440p
            {
                videoResolution = new Vector2Int(2560, 1440);
                displacement = 128;
                HasOpticalFlow = true;
            }
            else if (videoPlayer.width == 633 + 631) // 540p
            {
                videoResolution = new Vector2Int(960, 540);
                HasOpticalFlow = true;
                displacement = 32;
            }
            else
            {
                // Here videoResolution equals textureResolution, which keeps the USE_FLOW keyword
                // disabled in SetShaderKeywords and in LateUpdate.
                videoResolution = new Vector2Int((int)videoPlayer.width, (int)videoPlayer.height);
                HasOpticalFlow = false;
            }

            // Each setter calls SetShaderKeywords only when its value changes.
            Interpolate = UseFlow = HasOpticalFlow;

            // Play has to be called after the target texture is changed.
            // Otherwise we will end up with a high resolution image after
            // the first seek.
            videoPlayer.Play();
        }

        /// <summary>
        /// Each texture is set to null after release, so Initialized turns false and a later
        /// Initialize builds new ones.
        /// </summary>
        private void ReleaseRenderTextrures()
        {
            if (currentTexture != null)
            {
                currentTexture.Release();
                currentTexture = null;
            }

            if (previousTexture != null)
            {
                previousTexture.Release();
                previousTexture = null;
            }
        }

        private void SetShaderKeywords()
        {
            if (Interpolate)
            {
                VideoRenderer.material.EnableKeyword(ShaderKeyword.interpolate);
            }
            else
            {
                VideoRenderer.material.DisableKeyword(ShaderKeyword.interpolate);
            }

            // USE_FLOW needs both the flag and differing resolutions.
            if (UseFlow && videoResolution != textureResolution)
            {
                VideoRenderer.material.EnableKeyword(ShaderKeyword.useFlow);
            }
            else
            {
                VideoRenderer.material.DisableKeyword(ShaderKeyword.useFlow);
            }
        }

        private void VideoPlayer_frameReady(VideoPlayer source, long frameIdx)
        {
            // Frames that arrive before the textures exist are ignored, and frameIndex is not
            // updated for them either.
            if (!Initialized)
                return;

            frameIndex = frameIdx;

            // While the counter is 0, which covers every frame during a seek and the first one
            // after it, the decoded target is copied into currentTexture.
            if (afterSeekRecievedFrames == 0)
            {
                Graphics.Blit(videoPlayer.targetTexture, currentTexture);
            }

            // Alternates the decode target so the next frame lands in the other texture, which
            // keeps the last two frames available to the shader.
            videoPlayer.targetTexture = switchBuffer ? previousTexture : currentTexture;
            switchBuffer = !switchBuffer;

            // The first frame after a seek completes leaves the counter at 1 and the second leaves
            // it at 2; from the third frame on, the requested pause or play state is applied on
            // every frame.
            if (!seeking && afterSeekRecievedFrames > 1)
            {
                if (shouldBePaused)
                {
                    videoPlayer.Pause();
                }
                else
                {
                    videoPlayer.Play();
                }
            }

            if (!seeking)
            {
                afterSeekRecievedFrames++;
            }
        }

        private void VideoPlayer_seekCompleted(VideoPlayer source)
        {
            // A queued forced seek is tried at once, and if the one-second throttle refuses it, it
            // stays queued for LateUpdate. Without a queued seek, the player resumes so that
            // frames arrive and frameReady can apply the pause state.
            seeking = false;
            log.Info("Seek finished");
            if (forceSeekFrame >= 0)
            {
                if (Seek(forceSeekFrame))
                {
                    forceSeekFrame = -1;
                }
            }
            else
            {
                videoPlayer.Play();
            }
        }

        private void VideoPlayer_errorReceived(VideoPlayer source, string message)
        {
            // Messages containing this phrase are logged as warnings; all other messages are
            // logged as errors.
            if (message.Contains("VideoPlayer cannot play url"))
            {
                log.Warn("VideoPlayer error: " + message);
            }
            else
            {
                log.Error("VideoPlayer error: " + message);
            }
        }
    }
}
