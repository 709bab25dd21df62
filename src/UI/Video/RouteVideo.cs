/*
 * Plays a route video in step with a rider. Awake builds the player, a VideoPlayerControl that
 * reads this component as its speed and distance source, and a camera that renders only the video.
 * SetVideoPoints then gives the control a sync source built from distance and video-time pairs,
 * and SetVideoUrl opens the video. Update does nothing until player, sync source and both rider
 * sources are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Video;
using SydenorVideoPlayer = PeldaRia.Video.SydenorVideoPlayer;
using UnityEngine;

namespace Sydenor.UI.Video
{
    /// <summary>
    /// Represents a video playback providing synchronisation between riders distance and speed
    /// with video points defined by course author.
    /// </summary>
    public class RouteVideo : MonoBehaviourWithLog, ISpeedSource, IDistanceSource
    {
        private GameObject videoPlayerGo;
        private ILoggingManager loggingManager;
        private IUserManager userManager;
        private IVideoPlayerFactory playerFactory;
        private AppSettingsManager appSettings;

        public VideoPlayerControl VideoPlayerControl { get; private set; }
        public IVideoPlayer VideoPlayer { get; private set; }
        public IRouteRider Rider { get; set; }
        public Camera UnityCamera { get; private set; }
        public VideoSource SelectedVideoSource { get; private set; }
        public string SelectedVideoUrl { get; private set; }

        private void Awake()
        {
            loggingManager = IoC.Get<ILoggingManager>();
            playerFactory = IoC.Get<IVideoPlayerFactory>();
            userManager = IoC.Get<IUserManager>();
            appSettings = IoC.Get<AppSettingsManager>();

            videoPlayerGo = new GameObject("VideoPlayer") {layer = 9};
            var settingsData = appSettings.Load();
            // The player kind comes from the remote settings preference, and its quality comes
            // from locally saved app settings.
            VideoPlayer = playerFactory.CreatePlayer(userManager.GetRemoteSettings().VideoPlayerPreference, videoPlayerGo, settingsData.VideoQuality);
            // For this player the frame provider type is added to the log tag, e.g.
            // "SydenorVideoPlayer-X".
            if (VideoPlayer is SydenorVideoPlayer.SydenorVideoPlayer)
            {
                loggingManager.SetUserMetadata("video-player", $"{VideoPlayer.GetType().Name}-{(VideoPlayer as SydenorVideoPlayer.SydenorVideoPlayer)?.FrameProvider?.GetType().Name}");
            }
            else
            {
                loggingManager.SetUserMetadata("video-player", VideoPlayer.GetType().Name);
            }

            // This component is both the distance source and the speed source, so the control
            // reads the Rider-based properties below.
            VideoPlayerControl = new VideoPlayerControl
            {
                RiderDistance = this,
                RiderSpeed = this
            };
            VideoPlayerControl.SetVideoPlayer(VideoPlayer);

            var cameraGo = new GameObject("VideoCamera");
            cameraGo.transform.parent = transform;
            cameraGo.layer = 9;
            UnityCamera = cameraGo.AddComponent<Camera>();
            // Depth -1 renders this camera before cameras of greater depth, so those draw over the
            // video.
            UnityCamera.depth = -1;
            UnityCamera.clearFlags = CameraClearFlags.Color;
            // Only layer 9 is drawn, the layer given to both the camera object and the player
            // object, so this camera sees just the video.
            UnityCamera.cullingMask = 1 << 9;
            UnityCamera.nearClipPlane = 0.05f;

            videoPlayerGo.transform.parent = cameraGo.transform;
            // The player sits one unit in front of the camera, beyond the 0.05 near clip plane, so
            // it stays visible.
            videoPlayerGo.transform.localPosition = Vector3.forward;
        }

        public float Speed => (float) (Rider?.Speed ?? 0f);

        /// <summary>
        /// Negative distances are clamped: a rider LapDistance of -3 reads as 0. Without a rider
        /// the value is also 0.
        /// </summary>
        public float LapDistance => (float) Math.Max(0d, Rider?.LapDistance ?? 0);

        public float RouteDistance => (float) Math.Max(0d, Rider?.RouteDistance ?? 0);

        public bool Prepared => VideoPlayer.Initialized;

        public VideoSource VideoSource { get; private set; }

        private void Update()
        {
            if (VideoPlayerControl == null)
            {
                return;
            }

            if (VideoPlayerControl.VideoPlayer == null || VideoPlayerControl.VideoSyncSource == null
                || VideoPlayerControl.RiderDistance == null || VideoPlayerControl.RiderSpeed == null)
                return;

            // Playback speed is updated here only when Route is null; with a route set, Update
            // takes no action.
            if (VideoPlayerControl.Route == null)
            {
                //In free ride VideoPlayerControl.Route is null
                VideoPlayerControl.UpdateVideoPlaybackSpeed();
            }
        }

        /// <summary>
        /// Distances and video times are narrowed from double to float. Assigning the sync source
        /// replaces any earlier one and lets Update proceed.
        /// </summary>
        public void SetVideoPoints(IList<RouteVideoPointData> videoPoints)
        {
            var points = videoPoints.Select(x => new VideoPoint()
            {
                Distance = (float) x.Distance,
                Time = (float) x.VideoTime
            });
            VideoPlayerControl.VideoSyncSource = new VideoPointsSync(points, 29.97f);
        }

        /// <summary>
        /// Opens a video player that is ready to play the video.
        /// </summary>
        public void SetVideoUrl(string videoUrl, VideoSource videoSource, int streamFramesCount)
        {
            VideoPlayerControl.AllowUpdate = true;
            SelectedVideoUrl = videoUrl;
            SelectedVideoSource = videoSource;

            // Only the URL's last 30 characters are logged after "...". A 100-character URL logs
            // characters 70 to 99, a 12-character URL logs all 12, and a null URL logs only "...".
            loggingManager.SetUserMetadata("VideoUrl", $"...{videoUrl?.Substring(Math.Max(0, videoUrl.Length - 30), Math.Min(videoUrl.Length, 30))}");
            VideoPlayer.OpenVideo(videoUrl, streamFramesCount);

            // VideoSource is assigned only after OpenVideo returns, while SelectedVideoSource is
            // set before the call.
            VideoSource = videoSource;
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            VideoPlayerControl.SetMultiLap(lapCount, lapLength);
        }
    }
}
