using System;
using System.Collections.Generic;
using PeldaRia.Utils.Clocks;

namespace PeldaRia.Platform
{
    /// <summary>
    /// Records the frame rate second by second: for each full second of counted frames, the
    /// lowest and highest rate of a single frame, the second's average rate, and the lags counted
    /// in it; and over the whole time the lowest, highest and average of the seconds' rates.
    /// Nothing is recorded during a warm-up time after the start or a reset, and frames the
    /// caller marks to ignore are left out.
    /// </summary>
    public class FpsMeasurer
    {
        private readonly TimeSpan warmUp;
        private TimeSpan start;
        private TimeSpan lastFrame;
        private bool hasLastFrame;
        private double secondTime;
        private int secondFrames;
        private float secondMin = float.MaxValue;
        private float secondMax;
        private int lagsAtSecondStart = -1;
        private double totalTime;
        private int totalFrames;

        public FpsMeasurer(int warmUpMilliseconds)
        {
            warmUp = TimeSpan.FromMilliseconds(warmUpMilliseconds);
            MinFps = float.NaN;
            MaxFps = float.NaN;
            ResetStartTime();
        }

        /// <summary>
        /// Four values a recorded second: lowest, highest and average frame rate, and lags.
        /// </summary>
        public List<float> InfoList { get; } = new List<float>();

        public float MinFps { get; private set; }

        public float MaxFps { get; private set; }

        public float AvgFps => totalTime > 0 ? (float)(totalFrames / totalTime) : float.NaN;

        /// <summary>
        /// Starts the warm-up again and drops the second in progress (recorded seconds stay).
        /// </summary>
        public void ResetStartTime()
        {
            start = Clock.Now;
            hasLastFrame = false;
            secondTime = 0;
            secondFrames = 0;
            secondMin = float.MaxValue;
            secondMax = 0;
            lagsAtSecondStart = -1;
        }

        /// <summary>
        /// Called once a frame with the lags counted so far; ignore leaves the frame out.
        /// </summary>
        public void RecordFrame(bool ignore, int lagsCount)
        {
            var now = Clock.Now;
            var duration = (now - lastFrame).TotalSeconds;
            var measured = hasLastFrame && !ignore && now - start >= warmUp && duration > 0;
            lastFrame = now;
            hasLastFrame = true;
            if (!measured)
            {
                return;
            }

            if (lagsAtSecondStart < 0)
            {
                lagsAtSecondStart = lagsCount;
            }

            var fps = (float)(1.0 / duration);
            secondMin = Math.Min(secondMin, fps);
            secondMax = Math.Max(secondMax, fps);
            secondTime += duration;
            secondFrames++;
            totalTime += duration;
            totalFrames++;

            if (secondTime < 1.0)
            {
                return;
            }

            var average = (float)(secondFrames / secondTime);
            InfoList.Add(secondMin);
            InfoList.Add(secondMax);
            InfoList.Add(average);
            InfoList.Add(lagsCount - lagsAtSecondStart);
            MinFps = float.IsNaN(MinFps) ? average : Math.Min(MinFps, average);
            MaxFps = float.IsNaN(MaxFps) ? average : Math.Max(MaxFps, average);

            secondTime = 0;
            secondFrames = 0;
            secondMin = float.MaxValue;
            secondMax = 0;
            lagsAtSecondStart = lagsCount;
        }
    }
}
