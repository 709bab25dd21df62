/*
 * Tracks two clocks for a training: total time, the clock seconds since Start including pauses,
 * and time, which stops while paused. Each Pause records both values at that instant, and each
 * Resume records the total time. After Start, pause i is followed by resume i, and the conversion
 * and interval queries binary-search these ascending lists. Queries return neutral results until
 * Start has been called.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Maths;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.Timer
{
    public class TrainingTimer
    {
        public const double InvalidTime = -1;

        private double startClockTime;

        /// <summary>
        /// Clock reading at the latest Resume or Start; Time adds the clock time elapsed since then
        /// to the frozen time.
        /// </summary>
        private double lastResumeClockTime;
        /// <summary>
        /// Total times of each pause and resume, in ascending order; the resume at index i ends the
        /// pause at index i.
        /// </summary>
        private List<double> pauseTotalTimes;
        private List<double> resumeTotalTimes;

        // Keep track of pause time to calculate value at each pause
        private List<double> pauseTimes;
        
        private double time;
        public double Time { get {
                if (Paused) return time;
                return GetClockTime() - lastResumeClockTime + time;
            } }

        public double TotalTime
        {
            get
            {
                if (!Started)
                {
                    return 0;
                }
                return GetClockTime() - startClockTime;
            }
        }

        public double LastPauseTime => pauseTimes.Count > 0 ? pauseTimes[pauseTimes.Count - 1] : InvalidTime;

        public double LastPauseTotalTime => pauseTotalTimes.Count > 0 ? pauseTotalTimes[pauseTotalTimes.Count - 1] : InvalidTime;
        
        public bool Paused { get; private set; }

        public bool Started => startClockTime != InvalidTime;

        public TrainingTimer()
        {
            startClockTime = InvalidTime;
            lastResumeClockTime = InvalidTime;
            pauseTotalTimes = new List<double>();
            resumeTotalTimes = new List<double>();
            pauseTimes = new List<double>();
            time = 0;
            // A new timer reports Time 0 and Started false until Start runs.
            Paused = true;
        }

        public void Start()
        {
            time = 0;
            pauseTotalTimes.Clear();
            resumeTotalTimes.Clear();
            pauseTimes.Clear();
            startClockTime = GetClockTime();
            lastResumeClockTime = startClockTime;
            Paused = false;
        }

        public void Pause()
        {
            if (Paused)
            {
                return;
            }

            time = Time;
            pauseTotalTimes.Add(TotalTime);
            pauseTimes.Add(time);
            Paused = true;
        }

        public void Resume()
        {
            // Resume before Start is not blocked: it records a resume and lets Time run while
            // Started stays false.
            if (Started && !Paused)
            {
                return;
            }

            time = Time;
            resumeTotalTimes.Add(TotalTime);
            lastResumeClockTime = GetClockTime();
            Paused = false;
        }

        private double GetClockTime()
        {
            return Clock.Now.TotalSeconds;
        }

        /// <summary>
        /// The binary-search positions give the state: with pauses at 10 and 30 and a resume at 20,
        /// total time 15 gives indices 1 and 0 (paused) and 25 gives 1 and 1 (running). An exact
        /// hit counts as the element's own index, so the instant of a pause reads as running and
        /// the instant of a resume as paused.
        /// </summary>
        public bool PausedAt(double totalTime)
        {
            if (!Started || totalTime < 0 || totalTime > TotalTime)
            {
                return false;
            }

            if (pauseTotalTimes.Count == 0)
            {
                return false;
            }

            var pauseIndex = IndexOf(totalTime, pauseTotalTimes);
            var resumeIndex = IndexOf(totalTime, resumeTotalTimes);
            return pauseIndex != resumeIndex;
        }

        public bool RunAt(double totalTime)
        {
            if (!Started || totalTime < 0 || totalTime > TotalTime)
            {
                return false;
            }

            if (pauseTotalTimes.Count == 0)
            {
                // With no pauses, the timer was running over the whole started range.
                return true;
            }

            var pauseIndex = IndexOf(totalTime, pauseTotalTimes);
            var resumeIndex = IndexOf(totalTime, resumeTotalTimes);
            return pauseIndex == resumeIndex;
        }

        public double TotalTimeAtTimestamp(TimeSpan timestamp)
        {
            if (!Started)
            {
                return 0;
            }

            // The timestamp must come from the same clock as Clock.Now, since it is offset by the
            // start reading.
            return timestamp.TotalSeconds - startClockTime;
        }

        /// <summary>
        /// Converts running time to total time: it finds the pause the time follows and adds the
        /// running time elapsed since that pause to the pause's resume. With a pause at running
        /// time 10 resumed at total 25, time 15 maps to 25 + 5 = 30. Times not reached yet give
        /// +infinity.
        /// </summary>
        public double TotalTimeAt(double time)
        {
            if (time < 0)
            {
                return 0;
            }

            var totalTime = Time;
            var totalTotalTime = TotalTime;
            if (time >= totalTime)
            {
                return double.PositiveInfinity;
            }

            if (pauseTimes.Count == 0)
            {
                return time;
            }

            var pauseIndex = IndexOf(time, pauseTimes);
            if (pauseIndex == 0)
            {
                return time;
            }

            var pauseCount = pauseTimes.Count;
            var resumeCount = resumeTotalTimes.Count;
            if (pauseIndex == pauseCount && pauseCount != resumeCount)
            {
                return totalTotalTime;
            }

            var baseTotalTime = resumeTotalTimes[pauseIndex - 1];
            var deltaTime = time - pauseTimes[pauseIndex - 1];
            return baseTotalTime + deltaTime;
        }

        /// <summary>
        /// Inverse of TotalTimeAt: a total time inside a pause clamps to the running time that
        /// pause froze, through the Math.Max below. With a pause from total 10 to 25, total 18
        /// gives 10 and total 30 gives 10 + 5 = 15.
        /// </summary>
        public double TimeAt(double totalTime)
        {
            if (totalTime < 0)
            {
                return 0;
            }

            var currentTotalTime = TotalTime;
            var currentTime = Time;
            if (totalTime >= currentTotalTime)
            {
                return double.PositiveInfinity;
            }

            if (pauseTotalTimes.Count == 0)
            {
                return totalTime;
            }

            var pauseIndex = IndexOf(totalTime, pauseTotalTimes);
            if (pauseIndex == 0)
            {
                return totalTime;
            }

            var pauseCount = pauseTotalTimes.Count;
            var resumeCount = resumeTotalTimes.Count;
            // Past the last pause while still paused, the answer is the frozen current time.
            if (pauseIndex == pauseCount && pauseCount != resumeCount)
            {
                return currentTime;
            }

            var baseTime = pauseTimes[pauseIndex - 1];
            var deltaTime = Math.Max(0, totalTime - resumeTotalTimes[pauseIndex - 1]);
            return baseTime + deltaTime;
        }

        /// <summary>
        /// Returns the paused intervals clipped to totalTime1..totalTime2 as a flat list of start
        /// and end pairs, beginning with any pause already under way at totalTime1.
        /// </summary>
        public List<double> PauseTimes(double totalTime1, double totalTime2)
        {
            var times = new List<double>();

            if (!Started)
            {
                return times;
            }

            totalTime1 = Math.Max(0, totalTime1);
            totalTime2 = Math.Max(0, totalTime2);
            if (totalTime1 >= totalTime2)
            {
                return times;
            }

            if (PausedAt(totalTime1))
            {
                times.Add(totalTime1);

                var nextResume = NextResumeAfter(totalTime1);
                times.Add(Math.Min(nextResume, totalTime2));
            }

            var pauseIndex = IndexOf(totalTime1, pauseTotalTimes);
            var pauseTime = NextPauseAfter(totalTime1);
            while (pauseTime < totalTime2)
            {
                times.Add(pauseTime);

                // A pause with no resume yet runs to totalTime2.
                var resumeTime = pauseIndex < resumeTotalTimes.Count ? resumeTotalTimes[pauseIndex] : double.PositiveInfinity;
                times.Add(Math.Min(resumeTime, totalTime2));

                pauseIndex++;
                pauseTime = pauseIndex < pauseTotalTimes.Count ? pauseTotalTimes[pauseIndex] : double.PositiveInfinity;
            }

            return times;
        }

        /// <summary>
        /// Returns the running intervals as the same flat start and end pairs; resume i is followed
        /// by pause i + 1, hence the offset below.
        /// </summary>
        public List<double> RunningTimes(double totalTime1, double totalTime2)
        {
            var times = new List<double>();
            if (!Started)
            {
                return times;
            }

            totalTime1 = Math.Max(0, totalTime1);
            totalTime2 = Math.Max(0, totalTime2);
            if (totalTime1 >= totalTime2)
            {
                return times;
            }

            if (RunAt(totalTime1))
            {
                times.Add(totalTime1);
                var nextPause = NextPauseAfter(totalTime1);
                times.Add(Math.Min(nextPause, totalTime2));
            }

            var resumeIndex = IndexOf(totalTime1, resumeTotalTimes);
            var resumeTime = NextResumeAfter(totalTime1);
            while (resumeTime < totalTime2)
            {
                times.Add(resumeTime);
                var pauseTime = resumeIndex + 1 < pauseTotalTimes.Count ? pauseTotalTimes[resumeIndex + 1] : double.PositiveInfinity;
                times.Add(Math.Min(pauseTime, totalTime2));
                resumeIndex++;
                resumeTime = resumeIndex < resumeTotalTimes.Count ? resumeTotalTimes[resumeIndex] : double.PositiveInfinity;
            }

            return times;
        }

        /// <summary>
        /// First pause at or after totalTime, or +infinity if there is none.
        /// </summary>
        public double NextPauseAfter(double totalTime)
        {
            var pauseIndex = IndexOf(totalTime, pauseTotalTimes);
            if (pauseIndex == pauseTotalTimes.Count)
            {
                return double.PositiveInfinity;
            }

            return pauseTotalTimes[pauseIndex];
        }

        /// <summary>
        /// First resume at or after totalTime, or +infinity if there is none.
        /// </summary>
        public double NextResumeAfter(double totalTime)
        {
            var resumeIndex = IndexOf(totalTime, resumeTotalTimes);
            if (resumeIndex == resumeTotalTimes.Count)
            {
                return double.PositiveInfinity;
            }

            return resumeTotalTimes[resumeIndex];
        }

        /// <summary>
        /// Returns the index of an exact match, else the insertion point, which is the count of
        /// smaller entries; the list must be ascending.
        /// </summary>
        private static int IndexOf(double value, List<double> values)
        {
            var index = values.BinarySearch(value);
            if (index < 0)
            {
                return ~index;
            }

            return index;
        }
    }
}
