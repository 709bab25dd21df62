/*
 * Holds one sample of a rider's route distance and training time; the magnet reality calculator
 * uses these samples to build the rider and leader histories. The extension helpers read either
 * field from a sample that may be null and return 0.0 when it is null.
 */
#nullable enable
using JetBrains.Annotations;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training.GroupRide.MagnetReality
{
    /// <summary>
    /// This class represents a pair of distance and time at which rider is.
    /// </summary>
    internal class GapPair
    {
        public double Dist { get; }


        /// <summary>
        /// Settable because the calculator shifts older samples' times forward while a rider is
        /// nearly standing still.
        /// </summary>
        public double Time { get; set; }

        public GapPair(double dist, double time)
        {
            Dist = dist;
            Time = time;
        }

        public GapPair(IRouteRider rider) : this(rider.RouteDistance, rider.TrainingTime)
        {
        }

        public override string ToString()
        {
            // Distance is shown with no decimals and time with one, for example [1234;56.7].
            return $"[{Dist:F0};{Time:F1}]";
        }
    }

    internal static class GapPairExtension
    {
        [PublicAPI]
        public static double DistOrZero(this GapPair? pair)
        {
            // Lets callers read 0.0 from LastOrDefault on an empty list.
            return pair?.Dist ?? 0.0;
        }

        [PublicAPI]
        public static double TimeOrZero(this GapPair? pair)
        {
            return pair?.Time ?? 0.0;
        }
    }
}
