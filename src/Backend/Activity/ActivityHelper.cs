/*
 * Buckets samples into zones and turns the counts into whole-number percentages. Each level builds
 * on the previous one: counts, then percentages, then integer percentages whose rounding carries
 * the leftover.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Activity
{
    public static class ActivityHelper
    {
        /// <summary>
        /// Counts the non-NaN samples that fall in each zone. Zones must be non-empty, since
        /// GetZone then returns -1.
        /// </summary>
        public static List<double> GetTimeInZones(List<UserZoneData> zones, List<double> samples)
        {
            var result = new double[zones.Count];

            for (var i = 0; i < samples.Count; i++)
            {
                var sample = samples[i];
                if (double.IsNaN(sample))
                    continue;

                var zone = GetZone(zones, sample);
                result[zone]++;
            }

            return new List<double>(result);
        }
        
        
        public static List<double> GetPercentTimeInZones(List<UserZoneData> zones, List<double> samples)
        {
            var zoneCounter = GetTimeInZones(zones, samples);

            // Total of non-NaN samples; with none, every percentage becomes NaN (0/0).
            double assessedSamplesCount = 0;
            foreach (var counter in zoneCounter)
                assessedSamplesCount += counter;

            for (var i = 0; i < zoneCounter.Count; ++i)
                zoneCounter[i] = 100.0 * (zoneCounter[i] / assessedSamplesCount);

            return zoneCounter;
        }
        
        public static List<int> GetIntegerPercentTimeInZones(List<UserZoneData> zones, List<double> samples)
        {
            // algorithm https://en.wikipedia.org/wiki/Largest_remainder_method statistical analysis
            var percentTimeInZones = GetPercentTimeInZones(zones, samples);

            double remainder = 0;
            var result = new int[percentTimeInZones.Count];

            // Walks from the last zone to the first and carries each rounding error into the next
            // value, so the integers add to the rounded total. Example: 33.33, 33.33, 33.34 become
            // 33, 34, 33 (sum 100). Math.Round rounds .5 to even.
            for (var index = percentTimeInZones.Count - 1; index >= 0; --index)
            {
                double fraction = percentTimeInZones[index];
                int rounded = (int)Math.Round(fraction + remainder);

                remainder = fraction + remainder - rounded; // new remainder
                result[index] = rounded;
            }

            return new List<int>(result);
        }

        /// <summary>
        /// Return 0-based index of zone corresponding to specified value
        /// </summary>
        public static int GetZone(List<UserZoneData> zones, double value)
        {
            // Returns the first zone whose Value is above the sample. Example: bounds 100, 140,
            // 160 give 120 → 1; values at or above the last bound fall into the last zone, so 200
            // → 2.
            for (var i = 0; i < zones.Count; i++)
            {
                if (value < zones[i].Value)
                    return i;
            }
            return zones.Count - 1;
        }
    }
}
