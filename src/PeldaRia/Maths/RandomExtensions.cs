using System;

namespace PeldaRia.Maths
{
    /// <summary>
    /// Random numbers in a range.
    /// </summary>
    public static class RandomExtensions
    {
        /// <summary>
        /// A random number from min (inclusive) to max (exclusive).
        /// </summary>
        public static double NextDouble(this Random random, double min, double max)
        {
            return min + random.NextDouble() * (max - min);
        }
    }
}
