/*
 * Estimates a rider's FTP from a peak power value over one of several time spans by interpolating
 * in a table of sample peak powers that lines up index by index with a table of FTP values. Static
 * male and female tables are built once in the static constructor and handed out through
 * CreateDefaultEstimator, and the constructor keeps references to whatever tables it is given.
 * EstimateFtp finds the value's position in the span's list, interpolates between neighbouring FTP
 * entries, removes a per-span error fraction and clamps the result between a fixed floor and the
 * instance's ceiling.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using PeldaRia.Maths;
using PeldaRia.Extensions;

namespace Sydenor.Backend.Training
{
    public class FtpEstimator
    {
        /// <summary>
        /// Spans that have a sample list; EstimateFtp returns NaN for any other span.
        /// </summary>
        public IEnumerable<ValuesBufferStatsTimeSpan> SupportedPeakPowerForEstimate => _ppSamples.Keys;

        public double MaxAllowedFtp { get; }
        public double MinAllowedFtp => MinAllowedFtpValue;

        /// <summary>
        /// Per span, peak powers in ascending order as BinarySearch needs; entry i pairs with
        /// _ftpEstimate[i], so each list must match its length and hold at least two entries.
        /// </summary>
        private readonly Dictionary<ValuesBufferStatsTimeSpan, List<double>> _ppSamples;
        /// <summary>
        /// Fraction removed from the estimate per span; a span absent here gets 0 from
        /// GetValueOrDefault and is not reduced.
        /// </summary>
        private readonly Dictionary<ValuesBufferStatsTimeSpan, double> _expectedError;

        private readonly List<double> _ftpEstimate;

        private const double MinAllowedFtpValue = 50f;
        
        public const double MaxEstimatedFtpValueMale = 500f;
        public const double MaxEstimatedFtpValueFemale = 400f;

        private static readonly Dictionary<ValuesBufferStatsTimeSpan, List<double>> mSamples = new Dictionary<ValuesBufferStatsTimeSpan, List<double>>();
        private static readonly Dictionary<ValuesBufferStatsTimeSpan, List<double>> wSamples = new Dictionary<ValuesBufferStatsTimeSpan, List<double>>();

        private static readonly List<double> mEstimate;
        private static readonly List<double> wEstimate;

        private static readonly Dictionary<ValuesBufferStatsTimeSpan, double> DefaultExpectedError = new Dictionary<ValuesBufferStatsTimeSpan, double>();
    
        static FtpEstimator()
        {
            // The shorter the span, the larger the cut: 12% for 1 minute, 5% for 5 minutes, none
            // for 20 minutes.
            DefaultExpectedError.Add(ValuesBufferStatsTimeSpan.TimeSpan1Minute, 0.12);
            DefaultExpectedError.Add(ValuesBufferStatsTimeSpan.TimeSpan5Minutes, 0.05);
            DefaultExpectedError.Add(ValuesBufferStatsTimeSpan.TimeSpan20Minutes, 0.0);
        
            // Each male list holds 13 entries to match mEstimate; the female lists below hold 11
            // to match wEstimate.
            mSamples.Add(ValuesBufferStatsTimeSpan.TimeSpan1Minute, new List<double>() {323, 354, 403, 437, 464, 491, 522, 548, 582, 627, 666, 722, 759 });
            mSamples.Add(ValuesBufferStatsTimeSpan.TimeSpan5Minutes, new List<double>() { 239, 261, 287, 306, 322, 339, 354, 370, 389, 416, 444, 470, 502 });
            mSamples.Add(ValuesBufferStatsTimeSpan.TimeSpan20Minutes, new List<double>() { 202, 222, 244, 260, 274, 286, 298, 312, 329, 349, 375, 398, 432 });
            mEstimate = new List<double>() { 192, 211, 232, 247, 260, 272, 283, 296, 313, 332, 356, 378, 410 };

            wSamples.Add(ValuesBufferStatsTimeSpan.TimeSpan1Minute, new List<double>() { 213, 240, 276, 296, 323, 352, 372, 395, 432, 455, 477 });
            wSamples.Add(ValuesBufferStatsTimeSpan.TimeSpan5Minutes, new List<double>() { 169, 187, 212, 223, 237, 256, 270, 290, 307, 324, 339 });
            wSamples.Add(ValuesBufferStatsTimeSpan.TimeSpan20Minutes, new List<double>() { 151, 168, 183, 199, 208, 223, 238, 251, 263, 278, 306 });
            wEstimate = new List<double>() { 143, 160, 174, 189, 198, 212, 226, 238, 250, 264, 291 };
        }

        public static FtpEstimator CreateDefaultEstimator(UserGender gender)
        {
            switch (gender)
            {
                case UserGender.Male: return new FtpEstimator(mSamples, mEstimate, MaxEstimatedFtpValueMale);
                case UserGender.Female: return new FtpEstimator(wSamples, wEstimate, MaxEstimatedFtpValueFemale);
            }

            // Any other gender value yields null, which TrainingManager stores as the rider's
            // estimator.
            return null;
        }

        public FtpEstimator(Dictionary<ValuesBufferStatsTimeSpan, List<double>> samples, List<double> estimates, double maxAllowedFtp, Dictionary<ValuesBufferStatsTimeSpan, double> expectedError = null)
        {
            _ppSamples = samples;
            _ftpEstimate = estimates;
            // Without a caller table all instances share the one static error table.
            _expectedError = expectedError ?? DefaultExpectedError;
            MaxAllowedFtp = maxAllowedFtp;
        }

        /// <summary>
        /// Returns FTP estimate [W] based on provided time span type and value
        /// </summary>
        /// <param name="ppType">Type of time span</param>
        /// <param name="value">Value for given time span [W]</param>
        /// <returns>Estimated FTP</returns>
        public double EstimateFtp(ValuesBufferStatsTimeSpan ppType, double value)
        {
            if (!_ppSamples.ContainsKey(ppType) || double.IsNaN(value))
            {
                return double.NaN;
            }

            var ppSample = _ppSamples[ppType];
            int index = ppSample.BinarySearch(value);
            double estimate;
            if (index < 0)
            {
                //binary search returns negative index in this format if element is not found in collection: ~index represents the index of the first element that is larger than the element we are searching for
                index = VTMath.Clamp(~index - 1, 0, ppSample.Count - 2);
                double leftValue = ppSample[index];
                double rightValue = ppSample[index + 1];
                double lerp = VTMath.InverseLerp(leftValue, rightValue, value);
                double leftFtp = _ftpEstimate[index];
                double rightFtp = _ftpEstimate[index+1];
                estimate = VTMath.Lerp(leftFtp, rightFtp, lerp);
            }
            else
            {
                // An exact hit such as 306 in the male 5-minute list takes FTP 247 from the same
                // index.
                estimate = _ftpEstimate[index];
            }

            // Continuing the example, 242.3 reduced by 5% is about 230.2.
            estimate -= _expectedError.GetValueOrDefault(ppType) * estimate;
            // The floor is a fixed 50 W; the ceiling is the constructor's value, 500 or 400 for
            // the default estimators.
            return VTMath.Clamp(estimate, MinAllowedFtpValue, MaxAllowedFtp);
        }

    }
}
