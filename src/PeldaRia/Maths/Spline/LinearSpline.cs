using System;
using System.Collections.Generic;

namespace PeldaRia.Maths.Spline
{
    /// <summary>
    /// A piecewise linear function through points kept in order of x. Y reads it at any x:
    /// between two points on the line joining them, before the first and after the last point
    /// the end value.
    /// </summary>
    public class LinearSpline
    {
        private readonly List<double> xs = new List<double>();
        private readonly List<double> ys = new List<double>();

        public int Count => xs.Count;

        public double FirstX => xs[0];

        public double LastX => xs[xs.Count - 1];

        /// <summary>
        /// The span of x the points cover (last x less first x); 0 without points.
        /// </summary>
        public double Interval => xs.Count == 0 ? 0 : LastX - FirstX;

        public double FirstY => ys[0];

        public double LastY => ys[ys.Count - 1];

        /// <summary>
        /// Adds a point at its place in x order; a point with an x already present goes after
        /// the ones there (a step).
        /// </summary>
        public void AddPoint(double x, double y)
        {
            var index = Index(x);
            xs.Insert(index, x);
            ys.Insert(index, y);
        }

        public double XAt(int index)
        {
            return xs[index];
        }

        public double YAt(int index)
        {
            return ys[index];
        }

        /// <summary>
        /// The index of the first point whose x is above the given x (Count when there is none),
        /// so x lies between the points at index − 1 and index.
        /// </summary>
        public int Index(double x)
        {
            int lo = 0;
            int hi = xs.Count;
            while (lo < hi)
            {
                var mid = (lo + hi) / 2;
                if (xs[mid] <= x)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }

            return lo;
        }

        /// <summary>
        /// The function's value at x; throws when the spline has no points.
        /// </summary>
        public double Y(double x)
        {
            if (xs.Count == 0)
            {
                throw new InvalidOperationException("The spline has no points");
            }

            var index = Index(x);
            if (index == 0)
            {
                return ys[0];
            }

            if (index == xs.Count)
            {
                return ys[xs.Count - 1];
            }

            return VTMath.Lerp(xs[index - 1], ys[index - 1], xs[index], ys[index], x);
        }
    }
}
