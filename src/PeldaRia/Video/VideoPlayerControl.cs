using NLog;
using PeldaRia.AR;
using PeldaRia.Logging;
using PeldaRia.Maths;
using System;
using UnityEngine;

namespace PeldaRia.Video
{
    /// <summary>
    /// Keeps the video matching the rider's distance. It changes playback speed for small drift and
    /// seeks once the camera error is over MaxCameraDistanceError metres.
    /// </summary>
    public class VideoPlayerControl
    {
        #region Logging 

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        #endregion

        // If true, the control will allow to update video frame and playback speed
        public bool AllowUpdate { get; set; } = true;

        public float FixedVideoFrame
        {
            get
            {
                return fixedTimeFrame;
            }
        }

        public IDistanceSource RiderDistance { get; set; }
        public IVideoPlayer VideoPlayer { get; private set; }
        public ISpeedSource RiderSpeed { get; set; }
        public IVideoSync VideoSyncSource { get; set; }
        public ARRoute Route { get; set; }
        public int VideoFrameOffset { get; set; }
        public float CameraFollowDistance { get; set; }

        public float CameraDistanceError { get; private set; }
        public bool IsTimeFixed { get; private set; }

        public float FrameIndexDistanceCorrection { get; private set; }

        // The time of last playback speed change
        private DateTime lastPlaybackSpeedChange = DateTime.MinValue;
        private DateTime fixedTimeSeekFinished = DateTime.MinValue;

        // Minimum time interval between video playback speed changes
        private const float MinVideoPlaybackSpeedChangeInterval = 0.2f;

        private const float MaxPlaybackSpeed = 3.0f;
        private const float MaxCameraDistanceError = 200f;

        private int lapCount = 1;
        private double lapLength;
        public bool IsMultilap
        {
            get
            {
                return lapCount > 1;
            }
        }

        private float fixedTimeFrame;

        public void SetVideoPlayer(IVideoPlayer player)
        {
            VideoPlayer = player;
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }

        public void FixTimeByDistance(float distance)
        {
            FixTimeByFrame(VideoSyncSource.GetVideoFrameAtDistance(distance));
        }

        /// <summary>
        /// Resumes at quarter speed and forces a seek. UpdateVideoPlaybackSpeed then pauses once
        /// the fixed frame has been passed.
        /// </summary>
        public void FixTimeByFrame(float frame)
        {
            IsTimeFixed = true;
            fixedTimeFrame = frame;
            fixedTimeSeekFinished = DateTime.MinValue;

            if (VideoPlayer.IsPaused)
            {
                VideoPlayer.Resume();
            }
            VideoPlayer.SetPlaybackSpeed(0.25f);
            VideoPlayer.Seek((long)frame, true);
        }

        public void UnFixTime()
        {
            IsTimeFixed = false;
            float currentFrame = VideoSyncSource.GetVideoFrameAtDistance(RiderDistance.LapDistance);
            float videoSpeed = VideoSyncSource.AverageVideoSpeed(currentFrame, currentFrame);
            // A video speed of zero, for example at the ends of the sync table, gives playback
            // speed 0 so there is no division by zero.
            float playbackSpeed = videoSpeed != 0 ? RiderSpeed.Speed / videoSpeed : 0;
            if (VideoPlayer.IsPaused)
            {
                VideoPlayer.Resume();
            }
            VideoPlayer.SetPlaybackSpeed(playbackSpeed);
            lastPlaybackSpeedChange = DateTime.UtcNow;
            VideoPlayer.Seek((long)currentFrame, true);
        }

        // Skips the video to the desired distance
        private void SkipVideoToDistance(float distance)
        {
            float frame = VideoSyncSource.GetVideoFrameAtDistance(distance);

            SkipVideoToFrame((long)frame);
        }

        private void SkipVideoToFrame(long frame)
        {
            VideoPlayer.Seek(frame);
        }

        public void UpdateVideoPlaybackSpeed()
        {
            if (!AllowUpdate)
            {
                return;
            }

            if (IsTimeFixed)
            {
                if (VideoPlayer.IsSeeking)
                {
                    return;
                }

                if (fixedTimeSeekFinished == DateTime.MinValue)
                {
                    fixedTimeSeekFinished = DateTime.UtcNow;
                }

                // Waits 0.25 s after the seek finishes so the reported current frame has settled
                // before deciding to pause.
                if (DateTime.UtcNow.Subtract(fixedTimeSeekFinished).TotalSeconds < 0.25)
                {
                    return;
                }

                if (VideoPlayer.CurrentFrame > fixedTimeFrame)
                {
                    VideoPlayer.Pause();
                }
                if (VideoPlayer is SydenorVideoPlayer.SydenorVideoPlayer fixedRvp)
                {
                    fixedRvp.TargetFrame = fixedTimeFrame;
                }

                VideoPlayer.UpdateCurrentFrame();
                FrameIndexDistanceCorrection = 0;
                return;
            }

            // Get the frame corresponding to the current rider position
            float frameAtDistance = VideoSyncSource.GetVideoFrameAtDistance(RiderDistance.LapDistance);

            float cameraLapDistance = RiderDistance.LapDistance - CameraFollowDistance;

            // After the first lap, a camera position behind the lap start wraps to the end of the
            // previous lap.
            if (IsMultilap && RiderDistance.RouteDistance > RiderDistance.LapDistance)
            {
                if (cameraLapDistance < 0)
                {
                    cameraLapDistance += (float)lapLength;
                }
            }

            // Calculate the distance the camera follow distance behind the rider's position
            cameraLapDistance = Math.Max(0, cameraLapDistance);

            // Get the frame corresponding to the camera follow distance behind the rider's position
            float targetFrame = VideoSyncSource.GetVideoFrameAtDistance(cameraLapDistance) + VideoFrameOffset;

            if (Route != null)
            {
                float visibility = Route.GetVisibility(targetFrame);
                // When route visibility is above 10, the target comes from route geometry instead
                // of the video sync table.
                if (visibility > 10f)
                {
                    double riderRouteDistance = Route.GetDistanceForFrame(frameAtDistance) - CameraFollowDistance;
                    riderRouteDistance = Math.Max(0, riderRouteDistance);
                    targetFrame = (float)Route.GetFrameAtDistance(riderRouteDistance) + VideoFrameOffset;
                }
            }

            if (VideoPlayer is SydenorVideoPlayer.SydenorVideoPlayer rvp)
            {
                rvp.TargetFrame = targetFrame;
            }

            VideoPlayer.UpdateCurrentFrame();

            // Get the distance to the current playing frame
            float videoDistance = VideoSyncSource.GetDistanceForVideoFrame(VideoPlayer.CurrentFrame - VideoFrameOffset);

            // SydenorVideoPlayer computes target frame by using user position, but may
            // slightly change plaback speed to adjust target frame to actual player frame
            // To compensate it, add corrective ratio for target frame
            float correction = 0;

            if (Route != null)
            {
                double currentDistance = Route.GetDistanceForFrame(VideoPlayer.CurrentFrame - VideoFrameOffset);
                float frameLength = Mathf.Min(RiderDistance.RouteDistance, CameraFollowDistance);
                double riderRouteFrame = Route.GetFrameAtDistance(currentDistance + frameLength);
                correction = (float)(frameAtDistance - riderRouteFrame);
            }
            else
            {
                correction = targetFrame - (VideoPlayer.CurrentFrame - VideoFrameOffset);
            }

            // Correction fades linearly to zero as it grows. A gap of 0 frames is kept in full, 50
            // frames is halved, and 100 or more is dropped.
            float attenuationCoefficient = 
                VTMath.Lerp(0, 1, 100, 0, Mathf.Abs(correction));
            attenuationCoefficient = Mathf.Clamp01(attenuationCoefficient);
            correction *= attenuationCoefficient;

            FrameIndexDistanceCorrection = correction;

            // Camera distance error in meters
            CameraDistanceError = cameraLapDistance - videoDistance;

            if (IsMultilap)
            {
                // For laps after the first, the video may be showing the lap ahead. If measuring
                // against one lap length later gives the smaller error within range, nothing is
                // changed.
                float error = cameraLapDistance - (videoDistance + (float)lapLength);
                // Distance to next frame is smaller then distance between cars 
                if (Math.Abs(error) < Math.Abs(CameraDistanceError)
                    && Math.Abs(error) < MaxCameraDistanceError)
                    return;
            }

            if (Math.Abs(CameraDistanceError) > MaxCameraDistanceError)
            {
                // Skip the video to the desired position
                SkipVideoToDistance(cameraLapDistance);
                return;
            }

            // If the minimum time between changes is not yet reached, 
            // then nothing to do
            TimeSpan sinceLastChange = DateTime.UtcNow.Subtract(lastPlaybackSpeedChange);
            double sinceLastChangeSeconds = sinceLastChange.TotalSeconds;
            // A negative interval, where the clock went backwards, does not block the change.
            if (sinceLastChangeSeconds >= 0 && sinceLastChangeSeconds < 
                MinVideoPlaybackSpeedChangeInterval)
            {
                return;
            }

            // Time after which the speed will be adjusted
            float frameAdjustmentTimeDelta = 1f;

            // Distance by which the rider will move during the frame adjustment time
            float distanceDelta = frameAdjustmentTimeDelta * RiderSpeed.Speed;

            // The distance where the rider will be after the time delta
            float predictedPosition = cameraLapDistance + distanceDelta;

            // Calculate the frame after adjuting the video speed.
            float predictedFrame = VideoPlayer.CurrentFrame - VideoFrameOffset + frameAdjustmentTimeDelta * VideoPlayer.PlaybackSpeed * VideoPlayer.FrameRate;

            // The distance corresponding to the predicted frame
            float predictedVideoDistance = VideoSyncSource.GetDistanceForVideoFrame(predictedFrame);

            // The error in the predicted position
            float predictedCameraDistanceError = predictedPosition - predictedVideoDistance;

            // If the current speed already brings the video closer within one second, it is left
            // alone.
            if (Math.Abs(predictedCameraDistanceError) <= Math.Abs(CameraDistanceError))
            {
                // Do not adjust speed if video position will be closer to rider after adjustment
                return;
            }

            float predictedFrameAtDistance = VideoSyncSource.GetVideoFrameAtDistance(RiderDistance.LapDistance + distanceDelta);

            float newVideoSpeed = VideoSyncSource.AverageVideoSpeed(frameAtDistance, predictedFrameAtDistance);

            float newPlaybackSpeed = newVideoSpeed != 0 ? RiderSpeed.Speed / newVideoSpeed : 0;
            // '2' is magic constant used as frame count to compensate drift
            float driftCorrection = (targetFrame - VideoPlayer.CurrentFrame) / 2;
            newPlaybackSpeed += driftCorrection / VideoPlayer.FrameRate;
            // Clamped to 0..3x. A return of false from SetPlaybackSpeed, during a seek, leaves the
            // timestamp unchanged so the next call tries again.
            newPlaybackSpeed = Mathf.Clamp(newPlaybackSpeed, 0, MaxPlaybackSpeed);
            if (newPlaybackSpeed != VideoPlayer.PlaybackSpeed
                && VideoPlayer.SetPlaybackSpeed(newPlaybackSpeed))
            {
                lastPlaybackSpeedChange = DateTime.UtcNow;
            }
        }
    }
}
