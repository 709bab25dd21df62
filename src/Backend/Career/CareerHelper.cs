/*
 * Computes career points from ride duration, optionally scaled by an intensity factor that a
 * linear spline takes from the ratio of peak power to FTP, and formats points and dates for
 * display. The static constructor builds the spline, a number format that groups digits with
 * spaces, and a read-only map from achievement sample attributes to goal calculation rules, so all
 * three are ready before any member runs. Each rule pairs a goal with a function that either sets
 * or adds the value found under the sample key of a values dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Sydenor.Backend.Career.Achievements;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;

namespace Sydenor.Backend.Career
{
    public static class CareerHelper
    {
        /// <summary>
        /// Peak power is clamped to 0..1500 and FTP to 50..500 before their ratio is taken.
        /// </summary>
        private const double MaximalPower = 1500;
        private const double MaximalCareerFtp = 500;
        public const double MinimalCareerFtp = 50;

        /// <summary>
        /// Points earned per unit of duration before the intensity factor and the caller's
        /// coefficient are applied.
        /// </summary>
        public const double CareerPointsTimeCoefficient = 0.1;

        public const double BasePpFtpRatio = 0.8;
        public const int GrossMetabolicEfficiencyPercentage = 25;

        private static readonly LinearSpline tIMapper;

        private static readonly NumberFormatInfo CareerPointsFormatInfo;

        public static readonly ReadOnlyDictionary<CareerAchievementSampleAttribute, List<CareerAchievementGoalCalculationRule>> AchievemenstGoalsRulesMap;

        public const string SydenorAchievementSampleKey = "sample";
        public const string SydenorAchievementSecondsKey = "seconds";

        static CareerHelper()
        {
            // Maps the peak-power-to-FTP ratio to an intensity factor. The ratio 0.8
            // (BasePpFtpRatio) maps to exactly 1. The first point sets MinIntensityFactor to 0.85
            // and the last sets MaxIntensityFactor to 1.40.
            tIMapper = new LinearSpline();
            tIMapper.AddPoint(0.5, 0.85);
            tIMapper.AddPoint(0.59, 0.88);
            tIMapper.AddPoint(0.735, 0.958);
            tIMapper.AddPoint(BasePpFtpRatio, 1);
            tIMapper.AddPoint(0.9, 1.07);
            tIMapper.AddPoint(1, 1.15);
            tIMapper.AddPoint(1.05, 1.22);
            tIMapper.AddPoint(1.12, 1.3);
            tIMapper.AddPoint(1.20, 1.40);

            // Groups thousands with a space, so FormatCareerPoints(1234567) gives "1 234 567".
            CareerPointsFormatInfo = new NumberFormatInfo()
                {NumberGroupSeparator = " "};

            AchievemenstGoalsRulesMap = CreateAchievementsMapping();
        }

        public static double MinIntensityFactor => tIMapper.FirstY;
        public static double MaxIntensityFactor => tIMapper.LastY;

        /// <summary>
        /// Returns 0, with intensityFactorOut 0, when power or duration is NaN or not positive.
        /// instantPower only gates the result and does not scale it. Otherwise the result is
        /// duration × 0.1 × factor × pointsCoef. Example: duration 3600, peak 250 on FTP 250 (ratio
        /// 1, factor 1.15) and coef 1 give 3600 × 0.1 × 1.15 = 414.
        /// </summary>
        public static double CalculateCareerPoints(double instantPower, double peakPower, double duration,
                                                   double careerFtp, bool useIntensityFactor, double pointsCoef, out double intensityFactorOut)
        {
            intensityFactorOut = 0.0;
            if (Double.IsNaN(instantPower) || instantPower <= 0)
            {
                return 0;
            }

            if (Double.IsNaN(duration))
            {
                return 0;
            }

            duration = Math.Max(duration, 0);
            if (duration <= 0)
            {
                return 0;
            }

            var intensityFactor = 1.0;
            if (useIntensityFactor)
            {
                intensityFactor = GetIntensityFactor(peakPower, careerFtp);

                // A NaN factor, caused by an FTP below 50 or a NaN input, falls back to 1 so that
                // points are still awarded.
                if (Double.IsNaN(intensityFactor))
                {
                    intensityFactor = 1;
                }
            }

            intensityFactorOut = intensityFactor;
            return duration * CareerPointsTimeCoefficient * intensityFactor * pointsCoef;
        }

        public static double GetIntensityFactor(double peakPower, double ftp)
        {
            // An FTP below the minimum gives NaN instead of being clamped up. Only an FTP of 50 or
            // more is clamped, and then only to at most 500.
            if (Double.IsNaN(peakPower) || Double.IsNaN(ftp) || ftp < MinimalCareerFtp)
            {
                return Double.NaN;
            }

            peakPower = VTMath.Clamp(peakPower, 0, MaximalPower);
            ftp = VTMath.Clamp(ftp, MinimalCareerFtp, MaximalCareerFtp);
            // Example: peak 300 on FTP 250 gives a ratio of 1.2, which maps to 1.40; peak 200 on
            // FTP 250 gives 0.8, which maps to 1.
            var ratioFtp = peakPower / ftp;
            return tIMapper.Y(ratioFtp);
        }

        public static string FormatCareerPoints(int points) => points.ToString("n0", CareerPointsFormatInfo);

        /// <summary>
        /// The cast truncates toward zero, so 12.9 becomes 12 and -12.9 becomes -12.
        /// </summary>
        public static int RoundCareerPoints(double points) => (int)points;

        /// <summary>
        /// Expects a UTC time and shows it as a local short date in the current culture.
        /// </summary>
        public static string FormatDate(DateTime dateUtc) => dateUtc.ToLocalTime().ToShortDateString();

        private static ReadOnlyDictionary<CareerAchievementSampleAttribute, List<CareerAchievementGoalCalculationRule>> CreateAchievementsMapping()
        {
            // Kcal, distance and elevation goals take the latest sample value, while the
            // moving-time goal adds each sample to its running total.
            return new ReadOnlyDictionary<CareerAchievementSampleAttribute, List<CareerAchievementGoalCalculationRule>>(
                new Dictionary<CareerAchievementSampleAttribute, List<CareerAchievementGoalCalculationRule>>()
                {
                    {CareerAchievementSampleAttribute.KCal                  ,  new List<CareerAchievementGoalCalculationRule>()
                    {
                        new CareerAchievementGoalCalculationRule(CareerInAppUpdateableAchievementsGoals.KCalBurned     , SetValueDefaultFunc)
                }},
                    {CareerAchievementSampleAttribute.Distance              ,  new List<CareerAchievementGoalCalculationRule>()
                    {
                        new CareerAchievementGoalCalculationRule(CareerInAppUpdateableAchievementsGoals.DistanceInMeters    , SetValueDefaultFunc)
                }},
                    {CareerAchievementSampleAttribute.Elevation             ,  new List<CareerAchievementGoalCalculationRule>()
                    {
                        new CareerAchievementGoalCalculationRule(CareerInAppUpdateableAchievementsGoals.ElevationInMeters   , SetValueDefaultFunc)
                }},
                    {CareerAchievementSampleAttribute.Time                  ,  new List<CareerAchievementGoalCalculationRule>()
                    {
                        new CareerAchievementGoalCalculationRule(CareerInAppUpdateableAchievementsGoals.MovingTimeInSeconds , AddValueDefaultFunc) }}
                });
        }

        private static void AddValueDefaultFunc(CareerAchievementGoalData goal, Dictionary<string, double> values)
        {
            // A missing or NaN sample value leaves the goal unchanged; the same holds for
            // SetValueDefaultFunc.
            if (TryGetGoalValue(values, SydenorAchievementSampleKey, out var value))
            {
                goal.Value += value;
            }
        }
        private static void SetValueDefaultFunc(CareerAchievementGoalData goal, Dictionary<string, double> values)
        {
            if (TryGetGoalValue(values, SydenorAchievementSampleKey, out var value))
            {
                goal.Value = value;
            }
        }

        public static bool TryGetGoalValue(Dictionary<string, double> values, string sampleKey, out double value)
        {
            // True only when the key exists and its value is not NaN, so a NaN is treated as
            // missing.
            return values.TryGetValue(sampleKey, out value) && !double.IsNaN(value);
        }
    }
}
