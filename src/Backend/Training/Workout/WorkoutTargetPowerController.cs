/*
 * Softens the resistance target after the rider's measured power drops to a low level. It returns
 * a seed power, then ramps linearly from the seed to the requested target over a fixed span, timed
 * by the injected clock. The only state is when the latest low reading was seen.
 */
using System;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.Workout
{
    public class WorkoutTargetPowerController
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private double? lowPowerRampUpStartTime;
        private readonly IClock clock;

        private static bool Debug => Log.IsDebugEnabled;

        public int PowerSeed { get; }
        public int LowInstantPower { get; }

        public double RampUpTimespan { get; }

        /// <summary>
        /// The span must be positive because the ramp divides the elapsed time by it.
        /// </summary>
        public WorkoutTargetPowerController(IClock clock, int lowPower, int powerSeed, double rampUpTimespan)
        {
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock), "Clock instance can not be null");
            LowInstantPower = lowPower;
            PowerSeed = powerSeed;
            if (rampUpTimespan <= 0)
            {
                throw new ArgumentException("Ramp up timespan must be bigger then 0", nameof(rampUpTimespan));
            }
            RampUpTimespan = rampUpTimespan;
        }

        public double SafeTargetPower(double targetPower, double? instantPower)
        {
            // Targets below the seed, or no power reading, cancel any ramp and pass through.
            if (targetPower < PowerSeed || !instantPower.HasValue)
            {
                lowPowerRampUpStartTime = null;
                return targetPower;
            }

            var now = clock.Now.TotalSeconds;
            if (instantPower.Value <= LowInstantPower)
            {
                if (Debug)
                {
                    Log.Debug($"Target Power ramp up start detected. Instant power [{instantPower}] - target power [{targetPower}] - Ramp up target power seed [{PowerSeed}]");
                }

                // Each low reading restarts the ramp, so the ramp runs from the latest low
                // reading.
                lowPowerRampUpStartTime = now;
                return PowerSeed;
            }

            if (lowPowerRampUpStartTime.HasValue)
            {
                var timeElapsedSinceLastLowValue = now - lowPowerRampUpStartTime.Value;
                if (timeElapsedSinceLastLowValue < RampUpTimespan)
                {
                    // Truncated to whole watts: seed 50, target 250, a 10 s span and 4 s elapsed
                    // give 50 + 0.4 × 200 = 130.
                    var rampUpTargetPower = (int) VTMath.Lerp(PowerSeed, targetPower, timeElapsedSinceLastLowValue / RampUpTimespan);
                    if (Debug)
                    {
                        Log.Debug($"Target Power ramp up applied. Instant power [{instantPower}] - target power [{targetPower}] - Ramp up target power  [{rampUpTargetPower}]");
                    }

                    return rampUpTargetPower;
                }
                if (Debug)
                {
                    Log.Debug($"Target Power ramp up finished. Instant power [{instantPower}] - target power [{targetPower}]");
                }

                // The ramp is complete; further calls return the target until power drops low
                // again.
                lowPowerRampUpStartTime = null;
            }

            return targetPower;
        }
    }
}
