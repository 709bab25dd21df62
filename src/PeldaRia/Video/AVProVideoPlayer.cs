/*
 * Plays a video through an AVPro MediaPlayer created in Awake and shows it on a child quad whose
 * material uses an interpolation shader. LateUpdate builds two render textures once the player
 * yields its first texture, then copies each decoded frame into them. When interpolating below 1x
 * speed it alternates the two buffers and feeds the shader a 0–1 shift between the previous and
 * current frame. Two flags, one from Pause/Resume and one from a zero playback speed, decide
 * whether the player should be paused, and LateUpdate keeps the MediaPlayer in line with them.
 * Frames at or past StreamFrameCount form the rear group.
 */
using System;
using RenderHeads.Media.AVProVideo;
using RenderHeads.Media.AVProVideo.Android;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace PeldaRia.Video {
    public class AVProVideoPlayer : MonoBehaviourWithLog, IVideoPlayer {
        private struct ShaderKeyword {
            /// <summary>
            /// Shader keyword names switched on or off by SetShaderKeywords.
            /// </summary>
            public static string interpolate = "INTERPOLATE";
            public static string useFlow = "USE_FLOW";
        }

        private struct ShaderID {
            /// <summary>
            /// Property IDs looked up once from the shader property names and used for every Set
            /// call below.
            /// </summary>
            public static int previousFrame  = Shader.PropertyToID("_PreviousFrame");
            public static int currentFrame   = Shader.PropertyToID("_CurrentFrame");
            public static int displacement   = Shader.PropertyToID("_MaxDisplacement");
            public static int shift          = Shader.PropertyToID("_Shift");
            public static int flip           = Shader.PropertyToID("_Flip");
            public static int videoResolution = Shader.PropertyToID("_VideoResolution");
            public static int textureResolution = Shader.PropertyToID("_TextureResolution");
            public static int screenResolution = Shader.PropertyToID("_ScreenResolution");
        }

        /// <summary>
        /// FrameRate is reset to this in VideoPrepareAction, and every time/frame conversion here
        /// uses FrameRate.
        /// </summary>
        private const float DefaultFps = 29.97f;
        private Vector2Int videoResolution = Vector2Int.zero;
        private Vector2Int textureResolution = Vector2Int.zero;
        private MediaPlayer videoPlayer;
        private int displacement;
        private bool interpolate;
        private bool useFlow;
        /// <summary>
        /// Starts true, so a freshly prepared video is paused again in VideoPrepareAction until
        /// Resume clears it.
        /// </summary>
        private bool pausedByTrainingPause = true;
        /// <summary>
        /// Set while the requested playback speed is 0, which is enforced by pausing the player.
        /// </summary>
        private bool pausedByPlaybackSpeed;
        private RenderTexture currentTexture;
        private RenderTexture previousTexture;
        /// <summary>
        /// Chooses which render texture receives the newest frame; when true the newest frame is in
        /// previousTexture.
        /// </summary>
        private bool switchBuffer = true;
        /// <summary>
        /// False after a non-interpolating LateUpdate, so the next interpolating frame fills both
        /// buffers instead of alternating.
        /// </summary>
        private bool canSwitchBuffer = true;
        /// <summary>
        /// Texture frame count and video time from the previous LateUpdate, used to detect a new
        /// decoded frame and measure elapsed video time.
        /// </summary>
        private int previousTextureFrameCount;
        private float previousVideoTimeMs;
        /// <summary>
        /// MinValue lets the first SetPlaybackSpeed call pass the one-second throttle.
        /// </summary>
        private DateTime lastPlaybackSpeedChange = DateTime.MinValue;
        /// <summary>
        /// Fractional progress, in frames, from the last decoded frame toward the next one.
        /// </summary>
        private float shift;
        /// <summary>
        /// Frame index across both groups, refreshed only by UpdateCurrentFrame.
        /// </summary>
        private float localCurrentFrame;
        private bool intendedRear;
        
        public float FrameRate {get; private set;} = DefaultFps;

        private void Awake() {
            // Auto-open is off so nothing loads until OpenVideo.
            videoPlayer = gameObject.AddComponent<MediaPlayer>();
            videoPlayer.m_AutoOpen = false;
            // YpCbCr 4:2:0 textures are turned off on iOS and tvOS; only texture 0 of the producer
            // is read and blitted below.
            videoPlayer.PlatformOptionsIOS.useYpCbCr420Textures = false;
            videoPlayer.PlatformOptionsTVOS.useYpCbCr420Textures = false; 
            
            videoPlayer.PlatformOptionsAndroid.videoApi = VideoApi.MediaPlayer;
            videoPlayer.PlatformOptionsAndroid.preferSoftwareDecoder = true;
            
            GameObject videoMesh = GameObject.CreatePrimitive(PrimitiveType.Quad);
            videoMesh.name = "VideoMesh";
            videoMesh.layer = 9;
            // The quad only displays video, so its collider is removed.
            Destroy(videoMesh.GetComponent<MeshCollider>());
            VideoRenderer = videoMesh.GetComponent<MeshRenderer>();
            videoMesh.transform.parent = transform;

            // A per-player material instance, destroyed in OnDestroy.
            VideoRenderer.material = new Material(Shader.Find("Sydenor/FrameInterpolation"));
        }
        
        private void OnDisable() {
            // Releasing nulls both textures, so Initialized turns false and LateUpdate rebuilds
            // them after the component is re-enabled.
            ReleaseRenderTextures();
        }

        private void OnDestroy() {
            Destroy(VideoRenderer.material);
        }
        
        public bool Initialized => currentTexture != null && previousTexture != null;
        
        /// <summary>
        /// Get current playback frame
        /// </summary>
        public float CurrentFrame => 
            localCurrentFrame < StreamFrameCount ? localCurrentFrame : localCurrentFrame - StreamFrameCount;
        
        /// <summary>
        /// Get currently intended playback group (front/rear)
        /// </summary>
        public bool IntendedRear {
            get => intendedRear;
            set {
                if (intendedRear == value) return;

                intendedRear = value;
                // The new group is stored first so Seek adds the new offset: with StreamFrameCount
                // 300 and front frame 50, switching to rear forces a seek to 350 even mid-seek.
                Seek((int) CurrentFrame, true);
            }
        }

        /// <summary>
        /// Check if currently playing rear
        /// </summary>
        public bool IsRear  => localCurrentFrame >= StreamFrameCount;

        /// <summary>
        /// Amount of frames in a video stream
        /// </summary>
        public int StreamFrameCount { get; set; }

        /// <summary>
        /// Get currently playing frame for a video player
        /// </summary>
        public void UpdateCurrentFrame() {
            if (!Initialized) {
                // Before the textures exist the frame reads as 0.
                localCurrentFrame = 0;
                return;
            }

            // Video time in seconds times FrameRate: 2000 ms at 29.97 fps gives frame 59.94, and
            // the value stays fractional.
            localCurrentFrame = videoPlayer.Control.GetCurrentTimeMs() / 1000 * FrameRate;
        }
        /// <summary>
        /// The video supports optical flow and frame interpolation.
        /// </summary>
        public bool HasOpticalFlow { get; private set; }

        /// <summary>
        /// Get playback speed ratio.
        /// 1x - default
        /// </summary>
        public float PlaybackSpeed => videoPlayer.Control.GetPlaybackRate();
        
        /// <summary>
        /// MeshRenderer displaying video frames
        /// </summary>
        public Renderer VideoRenderer { get; private set; }
        
        /// <summary>
        /// If video player currently Paused
        /// </summary>
        public bool IsPaused => pausedByTrainingPause;

        /// <summary>
        /// If video player currently seeking to a differend playback time
        /// </summary>
        public bool IsSeeking => videoPlayer.Control.IsSeeking();

        private bool Interpolate {
            get => interpolate;
            set {
                // Keyword updates run only on an actual change.
                if (interpolate == value) return;

                interpolate = value;
                SetShaderKeywords();
            }
        }

        private bool UseFlow {
            get => useFlow;
            set {
                if (useFlow == value) return;

                useFlow = value;
                SetShaderKeywords();
            }
        }

        /// <summary>
        /// Height of the resolution chosen in VideoPrepareAction, e.g. 720 for the 1280x720
        /// mapping.
        /// </summary>
        public int CurrentQuality => videoResolution.y;

        /// <summary>
        /// Open video file
        /// </summary>
        /// <param name="videoUrl">URL or FilePath</param>
        /// <param name="streamFramesCount">Amount of frames in a video stream</param>
        public void OpenVideo(string videoUrl, int streamFramesCount) {
            // StopVideo releases the render textures, so the next LateUpdate recreates them sized
            // for the new video.
            StreamFrameCount = streamFramesCount;
            StopVideo();
            log.Info("AVProVideoPlayer opening url:" + videoUrl);
            videoPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, videoUrl, true);
        }

        /// <summary>
        /// Pause playback
        /// </summary>
        public void Pause() {
            log.Info("AVProVideoPlayer Pause");
            videoPlayer.Pause();
            // The flag keeps the player paused, because LateUpdate re-pauses it whenever the flag
            // is set.
            pausedByTrainingPause = true;
        }

        /// <summary>
        /// Resume Playback
        /// </summary>
        public void Resume() {
            log.Info("AVProVideoPlayer Resume");
            // While speed is 0 playback is not restarted; clearing the flag lets SetPlaybackSpeed
            // resume once the speed rises.
            if (!pausedByPlaybackSpeed) {
                videoPlayer.Play();
            }

            pausedByTrainingPause = false;
        }

        /// <summary>
        /// Stop playback and close video stream
        /// </summary>
        public void StopVideo() {
            videoPlayer.Stop();
            videoPlayer.CloseVideo();
            ReleaseRenderTextures();
        }

        /// <summary>
        /// Set playback speed ratio
        /// </summary>
        /// <param name="playbackSpeed">playback speed ratio</param>
        /// <returns>Success?</returns>
        public bool SetPlaybackSpeed(float playbackSpeed) {
            // Rejected while seeking or paused; the caller gets false and nothing changes.
            if (IsSeeking || IsPaused) return false;

            //we need to skip multiple frames at a time
            //so we need some buffer for frames
            TimeSpan speedSinceLastChange = DateTime.UtcNow.Subtract(lastPlaybackSpeedChange);
            // At most one change per second; earlier calls return false without touching the
            // player.
            if (speedSinceLastChange.TotalSeconds < 1.0) {
                return false;
            }
            
            //We cannot set playback speed to 0
            //We need to enforce pausing manually
            if (playbackSpeed == 0 && !pausedByPlaybackSpeed) {
                // Zero pauses and sets the flag; a positive speed later clears it and plays only
                // if Pause/Resume has not paused the player. Negative values change neither flag.
                pausedByPlaybackSpeed = true;
                videoPlayer.Pause();
            } else if (playbackSpeed > 0 && pausedByPlaybackSpeed) {
                pausedByPlaybackSpeed = false;
                if(!pausedByTrainingPause) videoPlayer.Play();
            }
            
            // The rate is applied even for 0, and the change time is recorded only on success.
            videoPlayer.Control.SetPlaybackRate(playbackSpeed);
            lastPlaybackSpeedChange = DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// Seek to frame
        /// </summary>
        /// <param name="frame">Frame index</param>
        /// <param name="force">Ignore IsSeeking</param>
        /// <returns>Success?</returns>
        public bool Seek(long frame, bool force = false) {
            // The rear offset is added before the checks: rear frame 10 with StreamFrameCount 300
            // seeks to 310 / 29.97 s, about 10344 ms.
            if (IntendedRear) {
                frame += StreamFrameCount;
            }
            
            // Fails until the render textures exist, and fails while a seek is running unless
            // forced.
            if (!Initialized) return false;
            if (IsSeeking && !force) return false;
    
            log.Info($"Request seek to frame = {frame} time = {TimeSpan.FromSeconds(frame / FrameRate)}");
            videoPlayer.Control.Seek((frame / FrameRate) * 1000);
            return true;
        }

        private void Initialize() {
            if (Initialized) return;
            // Returns quietly until the producer and its first texture exist; LateUpdate retries
            // every frame.
            if (videoPlayer.TextureProducer == null) return;

            Texture texture = videoPlayer.TextureProducer.GetTexture(0);
            if (!texture) return;
            
            // Two equal ARGB32 buffers matching the decoded texture size, without anti-aliasing or
            // mipmaps.
            currentTexture = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32) {
                antiAliasing = 1,
                autoGenerateMips = false,
                useMipMap = false,
            };
            previousTexture = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32) {
                antiAliasing = 1,
                autoGenerateMips = false,
                useMipMap = false,
            };
            
            currentTexture.Create();
            previousTexture.Create();
            
            // Set before VideoPrepareAction and SetShaderKeywords, which compare it with
            // videoResolution to decide on the flow keyword.
            textureResolution = new Vector2Int(texture.width, texture.height);
            
            // Both buffers start with the first frame, so the shader's first blend has two valid
            // inputs.
            Graphics.Blit(texture, currentTexture);
            Graphics.Blit(texture, previousTexture);

            VideoRenderer.material.SetTexture(ShaderID.previousFrame, currentTexture);
            VideoRenderer.material.SetTexture(ShaderID.currentFrame, currentTexture);
            
            // Prepares resolution, interpolation flags and playback; the explicit
            // SetShaderKeywords covers the case where those setters saw no change.
            VideoPrepareAction();
            SetShaderKeywords();
            
            VideoRenderer.material.SetVector(ShaderID.textureResolution, new Vector2(texture.width, texture.height));
            VideoRenderer.material.SetVector(ShaderID.videoResolution, new Vector2(videoResolution.x, videoResolution.y));
            VideoRenderer.material.SetVector(ShaderID.screenResolution, new Vector2(Screen.width, Screen.height));
            VideoRenderer.material.SetInt(ShaderID.displacement, displacement);
            
            // Passed to the shader as 0 or 1.
            int flip = videoPlayer.TextureProducer.RequiresVerticalFlip() ? 1 : 0;
            VideoRenderer.material.SetInt(ShaderID.flip, flip);
        }
        
        private void LateUpdate() {
            if (!Initialized) {
                Initialize();
                return;
            }
            
            var texture = videoPlayer.TextureProducer.GetTexture(0);
            if (!texture) return;
            
            int currentTextureFrameCount = videoPlayer.TextureProducer.GetTextureFrameCount();
            // Interpolation runs only when enabled for this video and speed is below 1x; otherwise
            // frames are copied as they arrive.
            if (Interpolate && PlaybackSpeed < 1f) {
                UseFlow = videoResolution != textureResolution;

                float currentTimeDifMs = videoPlayer.Control.GetCurrentTimeMs() - previousVideoTimeMs;
                float frameDif = currentTimeDifMs / 1000 * FrameRate;
                // Adds the video time elapsed since the last LateUpdate, in frames: 4 ms at 29.97
                // fps adds about 0.12.
                shift += frameDif;
                
                if (currentTextureFrameCount != previousTextureFrameCount) {
                    //Restart frame calculation sequence
                    shift -= (int)shift;

                    //If time (shift) improves by more than one frame
                    //We skip some frames
                    if (shift > frameDif) {
                        // Whole steps of frameDif are dropped: shift 0.3 with frameDif 0.12 drops
                        // 2 steps and leaves 0.06.
                        int skippedFrames = (int)(shift / frameDif);
                        shift -= skippedFrames * frameDif;
                    }
                    
                    if (canSwitchBuffer) {
                        // The new frame overwrites the older buffer, so the other buffer still
                        // holds the previous frame.
                        switchBuffer = !switchBuffer;
                        Graphics.Blit(texture, switchBuffer ? previousTexture : currentTexture);
                    } else {
                        // Coming from the non-interpolating path, both buffers get the new frame
                        // because neither holds a valid previous one.
                        Graphics.Blit(texture, currentTexture);
                        Graphics.Blit(texture, previousTexture);
                    }
                    // The buffer just written is bound as current, the other as previous.
                    VideoRenderer.material.SetTexture(ShaderID.currentFrame, switchBuffer ? previousTexture : currentTexture);
                    VideoRenderer.material.SetTexture(ShaderID.previousFrame, switchBuffer ? currentTexture : previousTexture);

                    // Pauses if the player reports rate 0 while the speed flag is still clear.
                    CheckAndPauseByPlaybackSpeed();
                }
                
                // Blend weight for the shader, clamped to 0..1.
                VideoRenderer.material.SetFloat(ShaderID.shift, Mathf.Clamp01(shift));
                canSwitchBuffer = true;
            } else {
                UseFlow = false;
                // Direct path: one buffer is bound to both slots, so both shader inputs are the
                // same frame.
                Graphics.Blit(texture, currentTexture);
                VideoRenderer.material.SetTexture(ShaderID.previousFrame, currentTexture);
                VideoRenderer.material.SetTexture(ShaderID.currentFrame, currentTexture);

                // Marks the buffers as stale for the next interpolating frame.
                canSwitchBuffer = false;
            }

            previousTextureFrameCount = currentTextureFrameCount;
            // Stored for the elapsed-time calculation in the next LateUpdate.
            previousVideoTimeMs = videoPlayer.Control.GetCurrentTimeMs();
            
            //sometimes player gets paused without any reason
            if (!pausedByTrainingPause && videoPlayer.Control.IsPaused() && !pausedByPlaybackSpeed) {
                // Restarts the player when it is paused although neither flag asks for that.
                videoPlayer.Play();
            }
            
            //in case user tries to unpause player by using rewind
            if (pausedByTrainingPause || pausedByPlaybackSpeed) {
                // Re-pauses the player when either flag is set but it is playing.
                if (!videoPlayer.Control.IsPaused()) {
                    videoPlayer.Pause();
                }
            }
        }
        
        private void CheckAndPauseByPlaybackSpeed() {
            if (videoPlayer.Control.GetPlaybackRate() == 0 && !pausedByPlaybackSpeed){
                pausedByPlaybackSpeed = true;
                videoPlayer.Pause();
            }
        }

        /// <summary>
        /// Matches the decoded width, within 10 pixels, against four known widths, each mapped to a
        /// resolution and displacement with optical flow on. For example, width 1690 differs from
        /// 1688 by 2 and maps to 1280x720 with displacement 40. Any other width uses the reported
        /// size with optical flow off.
        /// </summary>
        private void VideoPrepareAction() {
            FrameRate = DefaultFps;
            videoPlayer.Control.SetTextureProperties(
                FilterMode.Bilinear,
                TextureWrapMode.Clamp,
                0
            );

            if (Math.Abs(videoPlayer.Info.GetVideoWidth() - 1688) < 10) {
                videoResolution = new Vector2Int(1280, 720);
                displacement = 40;
                HasOpticalFlow = true;
            } else if (Math.Abs(videoPlayer.Info.GetVideoWidth() - 2528) < 10) {
                videoResolution = new Vector2Int(1920, 1080);
                displacement = 64;
                HasOpticalFlow = true;
            } else if (Math.Abs(videoPlayer.Info.GetVideoWidth() - 3372) < 10) {
                videoResolution = new Vector2Int(2560, 1440);
                displacement = 128;
                HasOpticalFlow = true;
            } else if (Math.Abs(videoPlayer.Info.GetVideoWidth() - 1264) < 10) {
                videoResolution = new Vector2Int(960, 540);
                HasOpticalFlow = true;
                displacement = 32;
            } else {
                videoResolution = new Vector2Int(videoPlayer.Info.GetVideoWidth(), videoPlayer.Info.GetVideoHeight());
                HasOpticalFlow = false;
            }
            
            // Interpolation and flow follow HasOpticalFlow; the flow keyword still needs the
            // texture and video resolutions to differ.
            Interpolate = UseFlow = HasOpticalFlow;
            
            log.Info($"Video prepared fps:{FrameRate} width:{videoResolution.x} height:{videoResolution.y} opticalflow:{HasOpticalFlow} displacement:{displacement}");
            // Playback starts and is paused straight away unless Resume has already cleared the
            // pause flag.
            videoPlayer.Play();
            if (pausedByTrainingPause) {
                videoPlayer.Pause();
            }
        }

        private void ReleaseRenderTextures() {
            if (currentTexture != null) {
                currentTexture.Release();
                currentTexture = null;
            }

            if (previousTexture != null) {
                previousTexture.Release();
                previousTexture = null;
            }
        }

        private void SetShaderKeywords() {
            if (Interpolate) {
                VideoRenderer.material.EnableKeyword(ShaderKeyword.interpolate);
            } else {
                VideoRenderer.material.DisableKeyword(ShaderKeyword.interpolate);
            }

            // Flow is enabled only when the texture size differs from the mapped video resolution.
            if (UseFlow && videoResolution != textureResolution) {
                VideoRenderer.material.EnableKeyword(ShaderKeyword.useFlow);
            } else {
                VideoRenderer.material.DisableKeyword(ShaderKeyword.useFlow);
            }
        }
    }
}
