using System;
using System.Collections.Generic;
using PeldaRia.Utils.Clocks;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Counts visible stutters of the frame rate. A frame is slow when its rate falls below a
    /// share of the average rate over a window of recent frames; a lag is counted when enough of
    /// the last few frames were slow, and then the count starts afresh so one stutter counts once.
    /// Nothing is counted during a warm-up time after the start or a reset, and frames the caller
    /// marks to ignore (paused, covered) are left out.
    /// </summary>
    public class LagMeasurer
    {
        private readonly int windowFrames;
        private readonly double slowRatio;
        private readonly int slowFramesForLag;
        private readonly int recentFrames;
        private readonly TimeSpan warmUp;
        private readonly Queue<double> window = new Queue<double>();
        private readonly Queue<bool> recent = new Queue<bool>();
        private double windowSum;
        private TimeSpan start;
        private TimeSpan lastFrame;
        private bool hasLastFrame;

        /// <param name="windowFrames">Frames the average rate is taken over (e.g. 20).</param>
        /// <param name="slowRatio">Share of the average rate below which a frame is slow (e.g. 0.8).</param>
        /// <param name="slowFramesForLag">Slow frames among the recent ones that make a lag (e.g. 7).</param>
        /// <param name="recentFrames">How many recent frames are looked at (e.g. 9).</param>
        /// <param name="warmUpMilliseconds">Time after the start or a reset when nothing is counted.</param>
        public LagMeasurer(int windowFrames, double slowRatio, int slowFramesForLag, int recentFrames, int warmUpMilliseconds)
        {
            this.windowFrames = windowFrames;
            this.slowRatio = slowRatio;
            this.slowFramesForLag = slowFramesForLag;
            this.recentFrames = recentFrames;
            warmUp = TimeSpan.FromMilliseconds(warmUpMilliseconds);
            ResetStartTime();
        }

        public int LagsCount { get; private set; }

        /// <summary>
        /// Starts the warm-up again and forgets the frames so far (the count stays).
        /// </summary>
        public void ResetStartTime()
        {
            start = Clock.Now;
            hasLastFrame = false;
            window.Clear();
            windowSum = 0;
            recent.Clear();
        }

        /// <summary>
        /// Called once a frame; ignore leaves the frame out.
        /// </summary>
        public void RecordFrame(bool ignore)
        {
            var now = Clock.Now;
            var duration = (now - lastFrame).TotalSeconds;
            var measured = hasLastFrame && !ignore && now - start >= warmUp && duration > 0;
            lastFrame = now;
            hasLastFrame = true;
            if (ignore)
            {
                recent.Clear();
            }

            if (!measured)
            {
                return;
            }

            if (window.Count == windowFrames)
            {
                var slow = 1.0 / duration < slowRatio * window.Count / windowSum;
                recent.Enqueue(slow);
                if (recent.Count > recentFrames)
                {
                    recent.Dequeue();
                }

                var slowCount = 0;
                foreach (var s in recent)
                {
                    if (s)
                    {
                        slowCount++;
                    }
                }

                if (slowCount >= slowFramesForLag)
                {
                    LagsCount++;
                    recent.Clear();
                }

                windowSum -= window.Dequeue();
            }

            window.Enqueue(duration);
            windowSum += duration;
        }
    }
}
