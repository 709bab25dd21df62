/*
 * Power-specific sample buffer. On each Add it runs the base statistics with NaN counted as 0 W,
 * then raises the stored peak for every moving-average window. From the 30-sample window it also
 * accumulates the fourth powers behind normalized power. Intensity factor, stress score, work and
 * calories are derived from these on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Training.Sample.Power
{
    public class ActivityPowerBuffer : ActivityValuesBuffer
    {
        public static readonly int NormalizedPowerWindow = ValuesBufferStatsTimeSpan.TimeSpan30Seconds.DurationInSeconds();

        internal static readonly Dictionary<int, int> DefaultMovingAverageConfig = new Dictionary<int, int>
        {
            {ValuesBufferStatsTimeSpan.TimeSpan5Seconds.DurationInSeconds(), 0},
            {ValuesBufferStatsTimeSpan.TimeSpan30Seconds.DurationInSeconds(), 0},
            {ValuesBufferStatsTimeSpan.TimeSpan1Minute.DurationInSeconds(), 0},
            {ValuesBufferStatsTimeSpan.TimeSpan5Minutes.DurationInSeconds(), 0},
            {ValuesBufferStatsTimeSpan.TimeSpan20Minutes.DurationInSeconds(), 0},
        };

        /// <summary>
        /// Replacement is forced on, so every sample counts in the statistics and no window is ever
        /// cleared for invalid samples. Each configured window starts with a NaN peak.
        /// </summary>
        public ActivityPowerBuffer(int invalidCount = 0, Dictionary<int, int> maConfig = null) :
            base(invalidCount, NormalizeMovingAverageConfig(maConfig), true)
        {
            foreach (var duration in SupportedMovingAverage)
            {
                ppValues.Add(duration, double.NaN);
            }
        }

        public double GetPeakPower(ValuesBufferStatsTimeSpan timeSpan)
        {
            return GetPeakPower(timeSpan.DurationInSeconds());
        }

        public double GetPeakPower(int timeSpan)
        {
            return ppValues.GetValueOrDefault(timeSpan, double.NaN);
        }

        /// <summary>
        /// Fourth root of the mean fourth power of the ready 30-sample averages: averages of 200
        /// and 300 give ((200^4 + 300^4) / 2)^(1/4) ≈ 264.
        /// </summary>
        public double GetNormalizedPower()
        {
            return npCount == 0 ? double.NaN : Math.Pow(npSum / npCount, 1.0 / 4);
        }

        public double GetTrainingStressScore(double ftp)
        {
            var intensityFactor = GetIntensityFactor(ftp);
            // Count × IF² / 36 equals Count × IF² × 100 / 3600, so 3600 samples at IF 1.0 score
            // 100.
            return Count * intensityFactor * intensityFactor / 36;
        }

        public double GetIntensityFactor(double ftp)
        {
            return ftp > 0 ? GetNormalizedPower() / ftp : double.NaN;
        }

        /// <summary>
        /// Fewer samples than seconds give NaN. Otherwise it prefers the peak kept for a configured
        /// window, keyed by the interval rounded to the nearest whole second. Failing that, it
        /// scans all samples with a sliding window, NaN as 0, and returns the highest window
        /// average: 2 s over samples 100, 300, 200 gives sums 400 then 500, so 250.
        /// </summary>
        public double GetPeakPower(TimeSpan interval)
        {
            if (Samples.Count < interval.TotalSeconds)
            {
                return double.NaN;
            }

            try
            {
                var key = Convert.ToInt32(interval.TotalSeconds);
                if (ppValues.TryGetValue(key, out var value))
                {
                    return value;
                }
            }
            catch
            {
                //on nonstandart numbers
            }

            var buf = 0.0;
            var peakBuf = 0.0;
            var queue = new Queue<double>();
            foreach (var sample in Samples)
            {
                var notNullSampleValue = double.IsNaN(sample) ? 0 : sample;
                if (queue.Count >= interval.TotalSeconds)
                {
                    buf += notNullSampleValue;
                    buf -= queue.Dequeue();
                    queue.Enqueue(notNullSampleValue);
                    peakBuf = Math.Max(peakBuf, buf);
                }
                else
                {
                    buf += notNullSampleValue;
                    queue.Enqueue(notNullSampleValue);
                    peakBuf = buf;
                }
            }

            return peakBuf / queue.Count;
        }

        public double GetWork()
        {
            // Average here is the sum divided by Count, so this is the plain sum of all samples,
            // with NaN taken as 0.
            return double.IsNaN(Average) ? 0.0 : Average * Count;
        }

        public double GetBurnedKCal(int gme = 24)
        {
            if (double.IsNaN(Average) || gme == 0)
            {
                return 0;
            }

            // With gme 24, 360000 J gives 360 kJ, which is 86.04 kcal, and dividing by 0.24 gives
            // about 358.5 kcal.
            return GetWork()
                   / 1000.0 // we change j to kj
                   / 4.184 // we change kj to kCal
                   / (gme / 100.0); // we make gme in prozentual
        }

        public override void Add(double value)
        {
            base.Add(value);

            // A window's peak moves only when its average is ready and beats the stored one.
            foreach (var peakTime in SupportedMovingAverage)
            {
                var ma = GetMovingAverage(peakTime);
                var pp = GetPeakPower(peakTime);

                if (!double.IsNaN(ma))
                {
                    if (double.IsNaN(pp) || ma > pp)
                    {
                        ppValues[peakTime] = ma;
                    }
                }
            }

            var np = GetMovingAverage(NormalizedPowerWindow);
            if (IsValidSample(np))
            {
                npSum += Math.Pow(np, 4);
                npCount++;
            }
        }

        /// <summary>
        /// Guarantees the 30-sample window that normalized power needs; a config lacking it is
        /// copied rather than changed. A null config uses the shared default dictionary.
        /// </summary>
        private static Dictionary<int, int> NormalizeMovingAverageConfig(Dictionary<int, int> config)
        {
            if (config == null)
            {
                return DefaultMovingAverageConfig;
            }

            if (config.ContainsKey(NormalizedPowerWindow))
            {
                return config;
            }

            return new Dictionary<int, int>(config) {[NormalizedPowerWindow] = 0};
        }


        private double npSum;
        private int npCount;
        private readonly Dictionary<int, double> ppValues = new Dictionary<int, double>();
    }
}
