/*
 * Collects numeric samples and, as each value arrives, updates the minimum, maximum and average
 * over the whole stream, plus optional fixed-length moving averages. Add first appends the raw
 * value to Samples, then DoUpdateStatistics folds it into the totals and into each window. To drop
 * the value leaving a window, it reads older entries of Samples back. Samples is never trimmed and
 * keeps non-finite values. Window lengths count samples, and time-span lookups use a span's
 * seconds as that count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training.Sample
{
    /// <summary>
    /// This is a metric compound on an analog of circular buffer that can be used for keeping
    /// the data samples of a specified size and ability to quickly calculate the min, max and average values
    /// </summary>
    public class ActivityValuesBuffer
    {
        /// <summary>
        /// Per-window state: Sum of the valid values, InvalidCount of the invalid ones, and Count
        /// of samples entered since the last Clear, held at WindowSize once the window is full.
        /// </summary>
        private class MovingAverage
        {
            public MovingAverage(int windowSize)
            {
                WindowSize = windowSize;
            }

            public int WindowSize { get; }

            public double Sum { get; set; }

            public int MaxInvalidCount { get; set; }

            public int InvalidCount { get; set; }

            /// <summary>
            /// Averages only the valid slots: a window of 5 with Sum 1000 and one invalid slot
            /// gives 1000 / 4 = 250.
            /// </summary>
            public double Value => WindowSize - InvalidCount > 0 ? Sum / (WindowSize - InvalidCount) : double.NaN;

            public int Count { get; set; }

            public bool IsReady => Count >= WindowSize;

            public void Clear()
            {
                Sum = 0;
                InvalidCount = 0;
                Count = 0;
            }
        }

        /// <summary>
        /// maConfig maps each window length to the number of invalid samples that window tolerates,
        /// clamped to 0..length; without it no windows exist. invalidCount pre-fills that many NaN
        /// samples through the normal statistics path.
        /// </summary>
        public ActivityValuesBuffer(int invalidCount = 0, Dictionary<int, int> maConfig = null, bool replaceNaNInStats = false)
        {
            Samples = new List<double>();
            InvalidCount = 0;
            Minimum = double.NaN;
            Maximum = double.NaN;
            Average = double.NaN;
            ReplaceNaNInStats = replaceNaNInStats;

            if (maConfig != null)
            {
                movingAverages = new Dictionary<int, MovingAverage>(maConfig.Count);
                foreach (var pair in maConfig)
                {
                    movingAverages[pair.Key] = new MovingAverage(pair.Key) {MaxInvalidCount = VTMath.Clamp(pair.Value, 0, pair.Key)};
                }
            }

            InitBufferValues(invalidCount);
        }

        private double sum;

        private readonly Dictionary<int, MovingAverage> movingAverages;

        public List<double> Samples { get; }

        public int InvalidCount { get; private set; }

        public double Minimum { get; private set; }

        public double Maximum { get; private set; }

        public double Average { get; private set; }

        public int Count => Samples.Count;

        public int ValidCount => Count - InvalidCount;

        public double LastValue => Count == 0 ? double.NaN : Samples[Count - 1];

        public bool ReplaceNaNInStats { get; }

        public double ValueAt(int index)
        {
            return Samples[index];
        }

        public double Value(double time)
        {
            return GetValue(Samples, time);
        }

        public virtual void Add(double value)
        {
            DoSampleAdd(value);
            DoUpdateStatistics(value);
        }

        /// <summary>
        /// Treats the list as one sample per time unit and interpolates linearly, clamping to the
        /// first or last sample outside the range. For time 2.25 the index is 3, giving
        /// Lerp(samples[2], samples[3], 0.25); time 2 gives fraction 1, so the result is
        /// samples[2]. A NaN neighbour yields the other neighbour. The list needs at least one
        /// sample.
        /// </summary>
        public static double GetValue(List<double> samples, double time)
        {
            var index = (int)Math.Ceiling(time);
            if (index <= 0)
            {
                return samples[0];
            }
            if (index >= samples.Count)
            {
                return samples[samples.Count - 1];
            }
            var a = samples[index - 1];
            var b = samples[index];
            if (double.IsNaN(a))
            {
                return b;
            }
            if (double.IsNaN(b))
            {
                return a;
            }
            var fraction = time - (index - 1);
            return VTMath.Lerp(a, b, fraction);
        }

        public static double GetLastValid(List<double> samples)
        {
            if (samples == null)
            {
                return double.NaN;
            }

            for (var i = samples.Count - 1; i >= 0; i--)
            {
                var value = samples[i];
                if (IsValidSample(value))
                {
                    return value;
                }
            }

            return double.NaN;
        }

        public double GetMovingAverage(ValuesBufferStatsTimeSpan timeSpan)
        {
            return GetMovingAverage(timeSpan.DurationInSeconds());
        }

        internal double GetMovingAverage(int timeSpan)
        {
            // Unknown lengths and windows that are not full yet both yield NaN.
            var value = movingAverages.GetValueOrDefault(timeSpan);
            return value is {IsReady: true} ? value.Value : double.NaN;
        }

        public void ResetMovingAvgStats(Func<int, bool> filter)
        {
            movingAverages.ForEach(s =>
            {
                // A null filter clears every window.
                if (filter?.Invoke(s.Key) ?? true)
                {
                    s.Value.Clear();
                }
            });
        }

        public IEnumerable<int> SupportedMovingAverage => movingAverages?.Keys;

        public static bool IsValidSample(double value)
        {
            return !(double.IsNaN(value) || double.IsInfinity(value));
        }

        private void DoSampleAdd(double value)
        {
            Samples.Add(value);
            if (!IsValidSample(value))
            {
                ++InvalidCount;
            }
        }

        private void DoUpdateStatistics(double value)
        {
            // With replacement on, a non-finite value enters every statistic as 0, while Samples
            // keeps the raw value.
            if (ReplaceNaNInStats)
            {
                value = IsValidSample(value) ? value : 0;
            }

            // Update statistics
            if (IsValidSample(value))
            {
                // average
                sum += value;
                // Count already includes the new sample, because DoSampleAdd ran first.
                var validTotal = ReplaceNaNInStats ? Count : ValidCount;
                Average = sum / validTotal;

                // min/max
                if (validTotal > 1)
                {
                    Minimum = Math.Min(value, Minimum);
                    Maximum = Math.Max(value, Maximum);
                }
                else
                {
                    // The first statistics sample sets both bounds directly, since both start as
                    // NaN.
                    Minimum = Maximum = value;
                }
            }

            var index = Count - 1;
            // Update moving Average
            if (movingAverages != null)
            {
                foreach (var ma in movingAverages.Values)
                {
                    if (IsValidSample(value))
                    {
                        ma.Sum += value;
                    }
                    else
                    {
                        ma.InvalidCount++;
                    }

                    ma.Count++;

                    // A full window drops the entry WindowSize places back: with a window of 5,
                    // the sixth sample (index 5) removes Samples[0].
                    if (ma.Count > ma.WindowSize)
                    {
                        var t = index - ma.WindowSize;
                        var d = ValueAt(t);
                        
                        // Undoes the leaving sample the way it was added: a finite value comes off
                        // Sum, a NaN taken as 0 under replacement changes nothing, and otherwise
                        // it was counted invalid and is uncounted.
                        if (IsValidSample(d))
                        {
                            ma.Sum -= d;
                        }
                        else if (!ReplaceNaNInStats)
                        {
                            ma.InvalidCount--;
                        }

                        ma.Count--;
                    }

                    // Too many invalid slots restart the window, so it reports NaN until
                    // WindowSize new samples arrive.
                    if (ma.InvalidCount > ma.MaxInvalidCount)
                    {
                        ma.Clear();
                    }
                }
            }
        }

        private void InitBufferValues(int invalidCount)
        {
            // Both steps run, so counts and windows treat each placeholder like a real NaN sample.
            for (var i = 0; i < invalidCount; ++i)
            {
                DoSampleAdd(double.NaN);
                DoUpdateStatistics(double.NaN);
            }
        }
    }
}
