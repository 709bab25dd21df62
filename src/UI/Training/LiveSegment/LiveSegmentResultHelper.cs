/*
 * Turns the gap between two times into a signed text; the `out` flag reports whether `time` is the
 * faster of the two.
 */
using PeldaRia.Utils.Formatters;
using System;

namespace Sydenor.UI.Training.LiveSegment
{
    public class LiveSegmentResultHelper
    {

        public static string GetDifferenceTime(double time, double competitorTime, TimeFormat timeFormat, out bool overcome)
        {
            // If either time is NaN there is nothing to compare, so the result is null and
            // `overcome` is false.
            if (double.IsNaN(competitorTime) || double.IsNaN(time))
            {
                overcome = false;
                return null;
            }

            var diff = time - competitorTime;
            var diffString = TimeFormatter.Format(Math.Abs(diff), timeFormat);
            overcome = diff < 0;
            // With time 95 and competitor 100 the diff is −5, giving "-" followed by the formatted
            // 5 seconds.
            return (overcome ? "-" : "+") + diffString;
        }
    }
}
