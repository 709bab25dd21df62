/*
 * Checks live training samples for plausibility. A sample passes when it is non-null, not NaN,
 * within its attribute's bounds and younger than a time window, five seconds by default.
 */
using System;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Maths;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend
{
    public static class TrainingSampleValidator
    {
        public static readonly TimeSpan DefaultSampleValidTimeSpan = TimeSpan.FromSeconds(5);
        
        public static double Max(this SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.Cadence:
                    return 300;
                case SydenorAttribute.Speed:
                    return 50;
                case SydenorAttribute.Power:
                    return 6144;
                case SydenorAttribute.HeartRate:
                    return 250;
                case SydenorAttribute.PowerBalance:
                    return 100;
            }

			// Attributes without a case, such as Distance, get no upper limit, so only the NaN and
			// age checks restrict them.
			return double.MaxValue;
        }
        
        public static double Min(this SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.Cadence:
                    return 0;
                case SydenorAttribute.Speed:
                    return 0;
                case SydenorAttribute.Power:
                    return 0;
                case SydenorAttribute.HeartRate:
                    return 0;
                case SydenorAttribute.PowerBalance:
                    return 0;
            }

            return double.MinValue;
        }

        public static bool IsValid(this TrainingSample value, TimeSpan currentTime)
        {
	        return IsValid(value, currentTime, DefaultSampleValidTimeSpan);
        }

        public static bool IsValid(this TrainingSample value)
        {
	        return IsValid(value, Clock.Now, DefaultSampleValidTimeSpan);
        }

        /// <summary>
        /// Age is currentTime minus the sample's timestamp and must be strictly below the window.
        /// At a current time of 12 s with the default window, a sample stamped 7 s (age 5 s) fails
        /// and one stamped 8 s passes. A Power value of 7000 fails the 6144 bound.
        /// </summary>
        public static bool IsValid(this TrainingSample value, TimeSpan currentTime, TimeSpan validTimeSpan)
        {
            return value != null 
                   && !double.IsNaN(value.Value) 
                   && value.Value.InBounds(value.Type.Min(), value.Type.Max())
                   && currentTime - value.Timestamp < validTimeSpan;
        }
    }
}
