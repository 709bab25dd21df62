/*
 * Tracks app and video smoothness during a training activity and reports it as one analytics
 * event. The caller drives CheckFrameRate with the app frame count and the route video. The public
 * overload first drops calls with missing video parts, tracks when the first video texture
 * appears, and feeds the lag and fps measurers. The internal overload then samples at most once
 * per MeasureInterval, scoring how far the app frame count moved and the gap between the shown and
 * expected video frames. Counters and timings build up in fields that Send reads out with
 * caller-supplied player details, while WriteFpsData dumps the debug-only fps measurements to CSV
 * files.
 */
using NLog;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Video;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Platform;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Sydenor.Backend.Training.Monitoring
{
    public class TrainingFrameRateMonitoring : ITrainingFrameRateMonitoring
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private const string EventName = "activity_framerate_event";

        private const string GaActivityId = "activity_id";
        private const string GaMeasureInterval = "measure_interval_second";
        private const string GaDuration = "duration_second";
        private const string GaAppStartFrames = "app_startframes_count";
        private const string GaAppMinFramesInInterval = "app_intervalframes_count";
        private const string GaAppLoadSeconds = "app_start_second";
        private const string GaAppBlockedSecond = "app_blocked_second";
        private const string GaAppBlockedCount = "app_blocked_count";
        private const string GaAppDelayedCount = "app_delayed_count";
        private const string GaVideoIgnoreGap = "video_ignoreframegap_count";
        private const string GaVideoPlayerName = "video_player_name";
        private const string GaVideoLoadSeconds = "video_start_second";
        private const string GaVideoHlsUsed = "hls_stream_used";
        private const string GaFrameProvider = "video_frame_provider";
        private const string GaVideoDelayedCount = "video_delayed_count";
        private const string GaVideoUniqueDelayedCount = "video_unique_delayed_count";
        private const string GaVideoUniqueFreezedCount = "video_unique_freezed_count";
        private const string GaVideoFailedLoading = "video_failed_loading";
        private const string GaVideoIsDownloaded = "video_is_downloaded";
        private const string GaVideoQualityDownCounter = "video_quality_down_counter";
        private const string GAHwAccelerationDisabled = "hw_acceleration_disabled";
        private const string GALagsCount = "lags_count";

        private readonly IAnalyticEventDataCollector eventDataCollector;
        private readonly IClock clock;
        /// <summary>
        /// Defaults for the app frame threshold and the allowed video frame offset. The constructor
        /// replaces either one with its AppConfig value whenever that value is non-zero.
        /// </summary>
        internal readonly int AppMinimumFramesInInterval = 10;
        internal readonly int VideoIgnoreFrameGap = 100;
        internal readonly TimeSpan MeasureInterval = TimeSpan.FromSeconds(1);
        
        internal const int AppStartFramesCount = 1;
        /// <summary>
        /// If the expected frame jumps more than this between samples, the jump is treated as a
        /// seek or sync change rather than as lag. Timers are re-based and no delay is counted.
        /// </summary>
        internal const int VideoSkipGap = 100;

        /// <summary>
        /// Clock reading at construction. Send's duration and the app and video start offsets are
        /// all measured from it.
        /// </summary>
        private readonly TimeSpan start;
        private TimeSpan appStarted = TimeSpan.Zero;
        private TimeSpan appBlockedTime = TimeSpan.Zero; 
        private TimeSpan lastClock;
        /// <summary>
        /// -1 marks that no app frame has been sampled yet.
        /// </summary>
        private long appLastFrame = -1L;
        private int appFrameDelayed;
        private int appFrameBlocked;

        private TimeSpan videoStarted = TimeSpan.Zero;
        private float lastExpectedVideoFrame;
        private float lastVideoFrame;
        private TimeSpan lastVideoFrameTime;
        private bool isInDelayedState;
        private bool isInFreezedState;
        private int videoDelayedCount;
        private int videoUniqueDelayedCount;
        private int videoUniqueFreezedCount;
        /// <summary>
        /// Starts true and is cleared once the renderer's material holds a _CurrentFrame texture.
        /// Nothing sets it back to true.
        /// </summary>
        private bool videoFailedLoading = true;
        private int videoQualityDownCounter;
        private bool hwAccelerationDisabled;
        private LagMeasurer lagMeasurer = new LagMeasurer(20, 0.8, 7, 9, 10000);
        private float lagsPerSecond;

        public LagMeasurer LagMeasurer => lagMeasurer;
        public bool VideoIsDownloaded { get; set; }
        
        private FpsMeasurer fpsMeasurer;

        public TrainingFrameRateMonitoring(IAnalyticEventManager analyticEventManager, IClock clock)
        {
            this.clock = clock ?? throw new ArgumentException("IClock is null in TrainingFrameRateMonitoring.");
            start = clock.Now;
            eventDataCollector = analyticEventManager?.CreateEventDataCollector(EventName) ??
                throw new ArgumentNullException(nameof(analyticEventManager));
            
            // A config value of zero means unset, which keeps the field defaults.
            int configFrames = AppConfig.MonitoringAppFramesPerSecond;
            if (configFrames != 0) AppMinimumFramesInInterval = configFrames;
            int configIgnoreGap = AppConfig.MonitoringVideoFramesIgnoreGap;
            if (configIgnoreGap != 0) VideoIgnoreFrameGap = configIgnoreGap;

            // The fps measurer exists only in debug or editor builds on Windows, macOS or Android.
            // Elsewhere fpsMeasurer stays null and every fps step in this class is skipped.
            var buildConfig = Caliburn.Micro.IoC.Get<IBuildConfig>();
            if (buildConfig.IsDebug || buildConfig.IsEditor)
            {
                if (buildConfig.IsWin || buildConfig.IsOsx || buildConfig.IsAndroid)
                {
                    fpsMeasurer = new FpsMeasurer(10000);
                }
            }
        }

        /// <summary>
        /// Does nothing when fpsMeasurer is null. Each call creates or overwrites both files in the
        /// application data folder.
        /// </summary>
        public void WriteFpsData()
        {
            if (fpsMeasurer == null)
                return;

            string dataPath = PeldaRia.Configurations.SystemConfig.ApplicationDataPath;
            string perSecondPath = Path.Combine(dataPath, "measured-per-second.csv");
            string perTrainingPath = Path.Combine(dataPath, "measured-overall.csv");
            
            List<float> perSecondInfo = fpsMeasurer.InfoList;
            float minFps = fpsMeasurer.MinFps;
            float maxFps = fpsMeasurer.MaxFps;
            float avgFps = fpsMeasurer.AvgFps;
            int lags = lagMeasurer.LagsCount;

            using (StreamWriter writer = new StreamWriter(perSecondPath))
            {
                writer.WriteLine("MinFps,MaxFps,AvgFps,Lags");
                // InfoList is flat, with four values per second in the order min, max, avg, lags.
                // Integer division drops a trailing incomplete group, so 10 entries give two rows.
                for (int i = 0; i < perSecondInfo.Count / 4; i++)
                {
                    // Invariant culture keeps the decimal point a dot, so it cannot clash with the
                    // comma separator.
                    writer.WriteLine(perSecondInfo[i*4].ToString(CultureInfo.InvariantCulture) + ","
                        + perSecondInfo[i*4 + 1].ToString(CultureInfo.InvariantCulture) + ","
                        + perSecondInfo[i*4 + 2].ToString(CultureInfo.InvariantCulture) + ","
                        + perSecondInfo[i*4 + 3].ToString(CultureInfo.InvariantCulture));
                }
            }

            using (StreamWriter writer = new StreamWriter(perTrainingPath))
            {
                writer.WriteLine("MinFps,MaxFps,AvgFps,LagsCount");
                writer.WriteLine(minFps.ToString(CultureInfo.InvariantCulture) + ","
                    + maxFps.ToString(CultureInfo.InvariantCulture) + ","
                    + avgFps.ToString(CultureInfo.InvariantCulture) + ","
                    + lags.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Fills every parameter from the accumulated state and starts the send without awaiting
        /// it. Duration runs from construction to now, so it includes time before the video
        /// started. Nothing is reset, so a second call reports cumulative totals.
        /// </summary>
        public void Send(Guid activityId, string videoPlayerName, string frameProvider, bool usedHLS)
        {
            float lagsCount = lagMeasurer.LagsCount;
            
            double duration = (clock.Now - start).TotalSeconds;
            eventDataCollector.WithParameterValue(GaActivityId, activityId.ToString());
            eventDataCollector.WithParameterValue(GaMeasureInterval, MeasureInterval.TotalSeconds);
            eventDataCollector.WithParameterValue(GaDuration, duration);
            eventDataCollector.WithParameterValue(GaAppStartFrames, AppStartFramesCount);
            eventDataCollector.WithParameterValue(GaAppMinFramesInInterval, AppMinimumFramesInInterval);
            eventDataCollector.WithParameterValue(GaAppLoadSeconds, appStarted.TotalSeconds);
            eventDataCollector.WithParameterValue(GaAppBlockedSecond, appBlockedTime.TotalSeconds);
            eventDataCollector.WithParameterValue(GaAppBlockedCount, appFrameBlocked);
            eventDataCollector.WithParameterValue(GaAppDelayedCount, appFrameDelayed);
            eventDataCollector.WithParameterValue(GaVideoIgnoreGap, VideoIgnoreFrameGap);
            eventDataCollector.WithParameterValue(GaVideoPlayerName, videoPlayerName);
            eventDataCollector.WithParameterValue(GaFrameProvider, frameProvider);
            eventDataCollector.WithParameterValue(GaVideoHlsUsed, usedHLS);
            eventDataCollector.WithParameterValue(GaVideoLoadSeconds, videoStarted.TotalSeconds);
            eventDataCollector.WithParameterValue(GaVideoDelayedCount, videoDelayedCount);
            eventDataCollector.WithParameterValue(GaVideoUniqueDelayedCount, videoUniqueDelayedCount);
            eventDataCollector.WithParameterValue(GaVideoUniqueFreezedCount, videoUniqueFreezedCount);
            eventDataCollector.WithParameterValue(GaVideoFailedLoading, videoFailedLoading);
            eventDataCollector.WithParameterValue(GaVideoIsDownloaded, VideoIsDownloaded);

            eventDataCollector.WithParameterValue(GaVideoQualityDownCounter, videoQualityDownCounter);
            eventDataCollector.WithParameterValue(GAHwAccelerationDisabled, hwAccelerationDisabled);          
            eventDataCollector.WithParameterValue(GALagsCount, lagsCount);

            eventDataCollector.SendAsync().AsyncCall();
        }
        
        /// <summary>
        /// Copies the player's QualityDownCounter. For other player types the previous value is
        /// kept.
        /// </summary>
        public void CheckQualityDownCounter(RouteVideo video)
        {
            var player = video.VideoPlayer;
           
            if (player is PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer)
            {
                videoQualityDownCounter = (player as PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer).QualityDownCounter;
            }
        }

        /// <summary>
        /// Unlike CheckQualityDownCounter, a player of another type resets the flag to false.
        /// </summary>
        public void CheckHwAcceleration(RouteVideo video)
        {
            var player = video.VideoPlayer;
           
            if (player is PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer)
            {
                hwAccelerationDisabled = !(player as PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer).HWAccelerated;
            }
            else
            {
                hwAccelerationDisabled = false;
            }
        }

        /// <summary>
        /// Per-frame entry point. A missing video, player, control, renderer or rider ends the call
        /// before anything is measured, including the throttled checks.
        /// </summary>
        public void CheckFrameRate(long appFrame, RouteVideo video, bool guiAbove)
        {
            if (video == null || video.VideoPlayer == null || video.VideoPlayerControl == null ||
                video.VideoPlayer.VideoRenderer == null)
                return;

            if (video.Rider == null)
                return;
            
            float videoFrame = video.VideoPlayer.CurrentFrame;
            // The frame the video should be showing for the rider's current lap distance, as given
            // by the sync source.
            float expectedFrame = 
                video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance((float)video.Rider.LapDistance);
            
            // The texture check repeats on every call until it succeeds. An exception is logged
            // and the flag stays set, so the next call tries again.
            if (videoFailedLoading)
            {
                try
                {
                    if (video.VideoPlayer.VideoRenderer.material.GetTexture("_CurrentFrame") != null)
                    {
                        videoFailedLoading = false;
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Frame monitoring - Getting the video texture Failed with exception:" + e);
                }
            }

            // Reset time if video control sync is changed
            if (Math.Abs(expectedFrame - lastExpectedVideoFrame) > VideoSkipGap)
            {
                // lastExpectedVideoFrame is refreshed only at sampled intervals, so this compares
                // against the last sample. For example, expected 1200 against a stored 1050 is a
                // jump of 150, which is over 100 and restarts both measurers.
                lagMeasurer.ResetStartTime();
                if (fpsMeasurer != null)
                    fpsMeasurer.ResetStartTime();
            }
            else
            {
                // The running lag total goes to the fps measurer together with each frame; it
                // fills the Lags column that WriteFpsData prints.
                lagMeasurer.RecordFrame(guiAbove || video.VideoPlayer.IsPaused);
                if (fpsMeasurer != null)
                    fpsMeasurer.RecordFrame(guiAbove || video.VideoPlayer.IsPaused, lagMeasurer.LagsCount);
            }

            CheckFrameRate(appFrame, video.VideoPlayer.IsPaused, videoFrame, expectedFrame);
        }

        /// <summary>
        /// Throttles the checks to one per MeasureInterval: calls that come sooner return without
        /// touching state. lastClock starts at zero, so the first call samples unless the clock
        /// reads under one interval. lastClock is updated only after both checks because
        /// CheckAppFrameRate uses the old value to size blocked time.
        /// </summary>
        internal void CheckFrameRate(long appFrame, bool videoIsPaused, float videoFrame, float videoExpectedFrame)
        {
            var now = clock.Now;
            if (now - lastClock < MeasureInterval)
            {
                return; // wait for the next interval.
            }

            CheckAppFrameRate(appFrame, now);
            CheckVideoFrameOffset(videoIsPaused, videoFrame, videoExpectedFrame, now);
            lastClock = now;
        }

        private void SaveTheLastValues(float currentFrame, float expectedFrame, TimeSpan now)
        {
            lastExpectedVideoFrame = expectedFrame;
            lastVideoFrame = currentFrame;
            lastVideoFrameTime = now;
        }

        /// <summary>
        /// Once per sample, compares the shown video frame with the expected one and counts delayed
        /// samples, delay streaks and freeze streaks.
        /// </summary>
        private void CheckVideoFrameOffset(bool videoIsPaused, float currentFrame, float expectedFrame, TimeSpan now)
        {
            // The first sample only records the video start offset and a baseline. If now equals
            // start, the offset stays zero and this branch runs again at the next sample.
            if (videoStarted == TimeSpan.Zero)
            {
                videoStarted = now - start;
                SaveTheLastValues(currentFrame, expectedFrame, now);
                return;
            }

            if (videoIsPaused)
            {
                SaveTheLastValues(currentFrame, expectedFrame, now);
                return;
            }

            // A seek or sync jump re-bases the stored values without counting anything.
            if (Math.Abs(expectedFrame - lastExpectedVideoFrame) > VideoSkipGap)
            {
                SaveTheLastValues(currentFrame, expectedFrame, now);
                return;
            }

            lastExpectedVideoFrame = expectedFrame;

            // A gap within tolerance ends both streaks. For example, shown 940 against expected
            // 1000 is a 60-frame gap, under the default of 100.
            if (Math.Abs(currentFrame - expectedFrame) <= VideoIgnoreFrameGap)
            {
                isInFreezedState = false;
                isInDelayedState = false;

                SaveTheLastValues(currentFrame, expectedFrame, now);
               
                return;
            }

            // Counted at every sampled interval while the gap lasts. The unique count rises only
            // once per streak.
            videoDelayedCount++;
            if (Log.IsDebugEnabled) Log.Debug("Frame monitoring - Video frames are delayed.");
           
            if (!isInDelayedState)
            {
                isInDelayedState = true;
                videoUniqueDelayedCount++;
            }

            // The saved frame and time are not updated while the frame is stuck, so elapsed time
            // is measured from when the frame last moved. If the frame has been stuck at 500 since
            // t=10 s and is still delayed, the freeze is counted at the first sample at or after
            // t=15 s. The freeze flag clears only when the gap falls back within tolerance.
            if (currentFrame == lastVideoFrame)
            {
                if (!isInFreezedState && now - lastVideoFrameTime >= TimeSpan.FromSeconds(5))
                {
                    isInFreezedState = true;
                    videoUniqueFreezedCount++;
                    if (Log.IsDebugEnabled) Log.Debug("Frame monitoring - Video is freezed.");
                }
                return;
            }
            
            SaveTheLastValues(currentFrame, expectedFrame, now);
        }

        /// <summary>
        /// Classifies how many app frames passed since the previous sample: none, exactly one
        /// (blocked), or any other offset up to AppMinimumFramesInInterval, negative ones included
        /// (delayed).
        /// </summary>
        private void CheckAppFrameRate(long currentFrame, TimeSpan now)
        {
            // The first sample uses the current frame as its baseline, so its offset is zero.
            if(appLastFrame == -1L)
                appLastFrame = currentFrame;
            
            // Frames below AppStartFramesCount (frame 0, with the constant at 1) count as still
            // loading. appStarted is set at the first sample past that point.
            if (currentFrame < AppStartFramesCount)
            {
                appLastFrame = currentFrame;
                return;
            }

            if (appStarted == TimeSpan.Zero)
            {
                appStarted = now - start;
            }

            long frameOffset = currentFrame - appLastFrame;
            switch (frameOffset)
            {
                // No progress, so it returns before updating appLastFrame, which already equals
                // currentFrame.
                case 0:
                    return;
                // Only one frame across at least a whole interval means the app stalled. The full
                // time since the previous sample is added, so a 1.4 s gap adds 1.4 s.
                case 1:
                    appFrameBlocked++;
                    appBlockedTime = appBlockedTime.Add(now - lastClock);
                    if (Log.IsDebugEnabled) Log.Debug("Frame monitoring - App frames have been blocking.");
                    break;
                default:
                {
                    // With the default of 10, a last frame of 100 and a current frame of 105 give
                    // an offset of 5 and count one delay. Offsets over 10 count nothing.
                    if (frameOffset <= AppMinimumFramesInInterval)
                    {
                        appFrameDelayed++;
                        if (Log.IsDebugEnabled) Log.Debug("Frame monitoring - App frames are delayed.");
                    }

                    break;
                }
            }

            appLastFrame = currentFrame;
        }
    }
}
