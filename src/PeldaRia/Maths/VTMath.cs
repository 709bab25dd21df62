using System;

namespace PeldaRia.Maths
{
    /// <summary>
    /// Interpolation and clamping on doubles and floats. The five-argument Lerp runs a straight
    /// line through two points (x0, y0) and (x1, y1) and reads it at x, also beyond the points.
    /// </summary>
    public static class VTMath
    {
        /// <summary>
        /// The value on the line through (x0, y0) and (x1, y1) at x, not clamped; y0 when the two
        /// x are equal.
        /// </summary>
        public static double Lerp(double x0, double y0, double x1, double y1, double x)
        {
            if (x1 == x0)
            {
                return y0;
            }

            return y0 + (y1 - y0) * (x - x0) / (x1 - x0);
        }

        public static float Lerp(float x0, float y0, float x1, float y1, float x)
        {
            return (float)Lerp((double)x0, y0, x1, y1, x);
        }

        /// <summary>
        /// a at t = 0, b at t = 1, not clamped.
        /// </summary>
        public static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Where value lies between a (0) and b (1), not clamped; 0 when a equals b.
        /// </summary>
        public static double InverseLerp(double a, double b, double value)
        {
            return a == b ? 0 : (value - a) / (b - a);
        }

        public static float InverseLerp(float a, float b, float value)
        {
            return a == b ? 0 : (value - a) / (b - a);
        }

        /// <summary>
        /// Like the five-argument Lerp, but clamped to the two points and eased at both ends
        /// (3t² − 2t³).
        /// </summary>
        public static float SmoothStep(float x0, float y0, float x1, float y1, float x)
        {
            var t = Clamp01(InverseLerp(x0, x1, x));
            t = t * t * (3 - 2 * t);
            return y0 + (y1 - y0) * t;
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static double Clamp(this double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }

        public static double Clamp01(double value)
        {
            return Clamp(value, 0.0, 1.0);
        }

        /// <summary>
        /// Whether value lies between min and max, both included.
        /// </summary>
        public static bool InBounds(this double value, double min, double max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// The largest multiple of step not above value, e.g. 127 with step 10 gives 120.
        /// </summary>
        public static float Floor(float value, float step)
        {
            return (float)(Math.Floor(value / step) * step);
        }

        /// <summary>
        /// The largest whole number not above the value.
        /// </summary>
        public static int FloorToInt(this float value)
        {
            return (int)Math.Floor(value);
        }

        /// <summary>
        /// Rounded to the nearest whole number, halves away from zero.
        /// </summary>
        public static int RountToInt(double value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }
    }
}
