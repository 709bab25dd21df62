using System;
using System.Collections.Generic;
using Mapbox.Utils;
using PeldaRia.GeoMaths;
using PeldaRia.Maths;

namespace PeldaRia.Trajectories
{
    /// <summary>
    /// A route as points with their distances from the start (metres, not decreasing). Values
    /// between points are interpolated linearly; before the start and past the end a position
    /// holds the end point. Latitude and longitude are in degrees, bearings in degrees clockwise
    /// from north, slopes as rise over run (0.05 is 5 %).
    /// </summary>
    public class Trajectory : ITrajectory
    {
        private const double EarthRadius = 6371000;

        /// <summary>
        /// Half the stretch of route over which GetBearingSmooth takes its bearing.
        /// </summary>
        private const double SmoothBearingHalfWindow = 25;

        private GeoPoint[] points = new GeoPoint[0];
        private double[] distances = new double[0];

        public int PointCount => points.Length;

        public double Length => distances.Length == 0 ? 0 : distances[distances.Length - 1];

        /// <summary>
        /// The sum of all rises along the route, in metres.
        /// </summary>
        public double Climb { get; private set; }

        public Vector2dBounds Bounds { get; private set; }

        public GeoPoint this[int index] => points[index];

        /// <summary>
        /// Takes the route's points and their distances from the start, one distance a point.
        /// </summary>
        public void Load(IList<GeoPoint> routePoints, IList<double> routeDistances)
        {
            if (routePoints.Count != routeDistances.Count)
            {
                throw new ArgumentException("Each point needs one distance");
            }

            points = new GeoPoint[routePoints.Count];
            routePoints.CopyTo(points, 0);
            distances = new double[routeDistances.Count];
            routeDistances.CopyTo(distances, 0);

            double climb = 0;
            double minLat = double.MaxValue, minLon = double.MaxValue, maxLat = double.MinValue, maxLon = double.MinValue;
            for (int i = 0; i < points.Length; i++)
            {
                if (i > 0 && points[i].altitude > points[i - 1].altitude)
                {
                    climb += points[i].altitude - points[i - 1].altitude;
                }

                minLat = Math.Min(minLat, points[i].latLon.x);
                maxLat = Math.Max(maxLat, points[i].latLon.x);
                minLon = Math.Min(minLon, points[i].latLon.y);
                maxLon = Math.Max(maxLon, points[i].latLon.y);
            }

            Climb = climb;
            Bounds = points.Length == 0
                ? new Vector2dBounds(new Vector2d(0, 0), new Vector2d(0, 0))
                : new Vector2dBounds(new Vector2d(minLat, minLon), new Vector2d(maxLat, maxLon));
        }

        /// <summary>
        /// The biggest index whose distance is not above the given one; 0 before the start.
        /// </summary>
        public int GetIndex(double distance)
        {
            return GetIndex(distance, 0);
        }

        /// <summary>
        /// As GetIndex, searching forward from start, which must not lie past the answer (a
        /// position that only moves ahead can pass its last index).
        /// </summary>
        public int GetIndex(double distance, int start)
        {
            var index = Math.Max(0, Math.Min(start, points.Length - 1));
            while (index + 1 < distances.Length && distances[index + 1] <= distance)
            {
                index++;
            }

            return index;
        }

        public double GetDistanceAt(int index)
        {
            return distances[index];
        }

        public GeoPoint GetPoint(double distance)
        {
            int i;
            double t;
            Locate(distance, out i, out t);
            if (t == 0)
            {
                return points[i];
            }

            var a = points[i];
            var b = points[i + 1];
            return new GeoPoint(
                VTMath.Lerp(a.latLon.x, b.latLon.x, t),
                VTMath.Lerp(a.latLon.y, b.latLon.y, t),
                VTMath.Lerp(a.altitude, b.altitude, t));
        }

        public GeoPoint GetPointAt(int index)
        {
            return points[index];
        }

        public Vector2d GetLatLon(double distance)
        {
            return GetPoint(distance).latLon;
        }

        public Vector2d GetLatLonAt(int index)
        {
            return points[index].latLon;
        }

        public double GetElevation(double distance)
        {
            return GetPoint(distance).altitude;
        }

        public double GetElevationAt(int index)
        {
            return points[index].altitude;
        }

        /// <summary>
        /// The slope of the segment under the distance; before the start the first segment's,
        /// past the end flat (0). A segment of no length reads as flat.
        /// </summary>
        public double GetSlope(double distance)
        {
            if (points.Length < 2 || distance >= Length)
            {
                return 0;
            }

            var i = Math.Min(GetIndex(distance), points.Length - 2);
            var len = distances[i + 1] - distances[i];
            return len <= 0 ? 0 : (points[i + 1].altitude - points[i].altitude) / len;
        }

        /// <summary>
        /// The metres climbed from the start up to the distance (rises only).
        /// </summary>
        public double GetClimb(double distance)
        {
            double climb = 0;
            for (int i = 0; i + 1 < points.Length && distances[i] < distance; i++)
            {
                var rise = points[i + 1].altitude - points[i].altitude;
                if (rise <= 0)
                {
                    continue;
                }

                var len = distances[i + 1] - distances[i];
                var part = distance >= distances[i + 1] || len <= 0 ? 1 : (distance - distances[i]) / len;
                climb += rise * part;
            }

            return climb;
        }

        /// <summary>
        /// The metres climbed from one distance to another: the climb up to the second less the
        /// climb up to the first (negative when going back).
        /// </summary>
        public double GetClimbBetween(double fromDistance, double toDistance)
        {
            return GetClimb(toDistance) - GetClimb(fromDistance);
        }

        /// <summary>
        /// Initial bearing from the segment's first point to its second.
        /// </summary>
        public double GetBearingAt(int segment)
        {
            return Bearing(points[segment].latLon, points[segment + 1].latLon);
        }

        /// <summary>
        /// The bearing from a little before the distance to a little after it, so that a bend
        /// turns the bearing gradually.
        /// </summary>
        public double GetBearingSmooth(double distance)
        {
            if (points.Length < 2)
            {
                return 0;
            }

            var from = VTMath.Clamp(distance - SmoothBearingHalfWindow, 0, Length);
            var to = VTMath.Clamp(distance + SmoothBearingHalfWindow, 0, Length);
            if (to - from <= 0)
            {
                return GetBearingAt(Math.Min(GetIndex(distance), points.Length - 2));
            }

            return Bearing(GetLatLon(from), GetLatLon(to));
        }

        /// <summary>
        /// The distance along the route of the route's nearest place to the given one, and in
        /// offset how far (metres) that place is from it; NaN and offset NaN for an empty route.
        /// </summary>
        public double FindClosestPoint(double latitude, double longitude, out double offset)
        {
            offset = double.NaN;
            if (points.Length == 0)
            {
                return double.NaN;
            }

            // Metres east (x) and north (y) of the given place, on a plane touching the earth there.
            var cosLat = Math.Cos(latitude * Math.PI / 180);
            double ToX(Vector2d p) => (p.y - longitude) * Math.PI / 180 * EarthRadius * cosLat;
            double ToY(Vector2d p) => (p.x - latitude) * Math.PI / 180 * EarthRadius;

            var best = distances[0];
            var bestSq = Sq(ToX(points[0].latLon)) + Sq(ToY(points[0].latLon));
            for (int i = 0; i + 1 < points.Length; i++)
            {
                double ax = ToX(points[i].latLon), ay = ToY(points[i].latLon);
                double bx = ToX(points[i + 1].latLon), by = ToY(points[i + 1].latLon);
                double dx = bx - ax, dy = by - ay;
                var lenSq = dx * dx + dy * dy;
                var t = lenSq <= 0 ? 0 : VTMath.Clamp01(-(ax * dx + ay * dy) / lenSq);
                var distSq = Sq(ax + t * dx) + Sq(ay + t * dy);
                if (distSq < bestSq)
                {
                    bestSq = distSq;
                    best = VTMath.Lerp(distances[i], distances[i + 1], t);
                }
            }

            offset = Math.Sqrt(bestSq);
            return best;
        }

        private static double Sq(double v)
        {
            return v * v;
        }

        /// <summary>
        /// The segment index and the fraction along it for a distance, clamped to the route.
        /// </summary>
        private void Locate(double distance, out int index, out double fraction)
        {
            index = GetIndex(distance);
            fraction = 0;
            if (index + 1 >= points.Length || distance <= distances[index])
            {
                return;
            }

            var len = distances[index + 1] - distances[index];
            fraction = len <= 0 ? 0 : VTMath.Clamp01((distance - distances[index]) / len);
        }

        private static double Bearing(Vector2d from, Vector2d to)
        {
            var lat1 = from.x * Math.PI / 180;
            var lat2 = to.x * Math.PI / 180;
            var dLon = (to.y - from.y) * Math.PI / 180;
            var y = Math.Sin(dLon) * Math.Cos(lat2);
            var x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            var degrees = Math.Atan2(y, x) * 180 / Math.PI;
            return (degrees + 360) % 360;
        }
    }
}
