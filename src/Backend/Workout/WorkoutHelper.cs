/*
 * Maps each WorkoutType to its scale maximum, unit formatter and interval color, and converts
 * between watts and the unit a workout stores its interval values in. The two conversions are
 * inverses for Power, PowerWeight and FTP. They throw for any other type, or when the weight or
 * FTP that the type needs is zero.
 */
using System;
using Sydenor.UI;
using Sydenor.Utils;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.Backend.Workout
{
    public static class WorkoutHelper
    {
        /// <summary>
        /// Upper scale for interval values by type: Power 1100, PowerWeight 12, FTP 200, Slope 20;
        /// any other type gets 0.
        /// </summary>
        public static float GetMaximumIntervalValue(WorkoutType workoutType)
        {
            switch (workoutType)
            {
                case WorkoutType.Power:
                    return 1100;
                case WorkoutType.PowerWeight:
                    return 12f;
                case WorkoutType.FTP:
                    return 200;
                case WorkoutType.Slope:
                    return 20;
            }

            return 0;
        }

        /// <summary>
        /// Any type not listed gets null, so callers must handle a missing formatter.
        /// </summary>
        public static UnitFormatter GetUnitFormatter(WorkoutType workoutType)
        {
            switch (workoutType)
            {
                case WorkoutType.Power:
                    return Units.WattsFormatter;
                case WorkoutType.PowerWeight:
                    return Units.WattKgFormatter;
                case WorkoutType.FTP:
                    return Units.FtpFormatter;
                case WorkoutType.Slope:
                    return Units.SlopeFormatter;
            }

            return null;
        }

        /// <summary>
        /// To store in the interval independent of user's weight or FTP
        /// </summary>
        public static double ConvertWattsToWorkoutUnits(double power, WorkoutType workoutType, double weight = 0, double ftp = 0)
        {
            // PowerWeight divides watts by weight, so 300 W at 75 gives 4. FTP gives a percentage,
            // so 250 W at an ftp of 200 gives 125. Slope and any other type throw.
            switch (workoutType)
            {
                case WorkoutType.Power:
                    return power;
                case WorkoutType.PowerWeight:
                    if (weight == 0)
                        throw new ArgumentOutOfRangeException(nameof(weight));
                    return power / weight;
                case WorkoutType.FTP:
                    if (ftp == 0)
                        throw new ArgumentOutOfRangeException(nameof(ftp));
                    return 100 * (power / ftp);
                default:
                    throw new ArgumentOutOfRangeException(nameof(workoutType));
            }
        }

        /// <summary>
        /// Returns power in Watts
        /// </summary>
        public static double ConvertWorkoutUnitsToWatts(double value, WorkoutType workoutType, double weight = 0, double ftp = 0)
        {
            // Reverses the conversion above: 4 at weight 75 gives 300 W, and 125 at an ftp of 200
            // gives 250 W.
            switch (workoutType)
            {
                case WorkoutType.Power:
                    return value;
                case WorkoutType.PowerWeight:
                    if (weight == 0)
                        throw new ArgumentOutOfRangeException(nameof(weight));
                    return value * weight;
                case WorkoutType.FTP:
                    if (ftp == 0)
                        throw new ArgumentOutOfRangeException(nameof(ftp));
                    return (value * ftp) / 100;
                default:
                    throw new ArgumentOutOfRangeException(nameof(workoutType));
            }
        }

        /// <summary>
        /// Color for the progress interval
        /// </summary>
        public static Color GetIntervalColor(double value, WorkoutType workoutType)
        {
            var max = GetMaximumIntervalValue(workoutType);
            // The value is normalised against the type's maximum and clamped to 0..1, which picks
            // the point on the power gradient. A Power value of 550 gives a phase of 0.5, and 1500
            // gives 1.
            var phase = Mathf.Clamp01((float) value / max);

            return Graphics2DUtils.GetLinearGradientColor(Colors.Workouts.PowerGradient,
                Colors.Workouts.PowerGradientLocations, phase);
        }
    }
}
