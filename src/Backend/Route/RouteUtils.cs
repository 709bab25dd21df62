/*
 * Static helpers over a route's geometry, a list of points that must be sorted by distance for the
 * binary search to work. A lookup by distance finds the segment around a given distance, and
 * altitude and slope are then interpolated or computed from that segment. Other helpers turn a
 * route into a trajectory, pick the video whose quality best fits a requested level, and build the
 * sorted, de-duplicated list of splits that ends at the route finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.GeoMaths;
using Sydenor.Backend.Api;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Route
{
    public static class RouteUtils
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        
        private static bool Debug => Log.IsDebugEnabled;

        /// <summary>
        /// Shared search key reused by IndexOfPointForDistance to avoid an allocation per lookup;
        /// the key is kept per thread, so concurrent calls do not overwrite each other's key.
        /// </summary>
        [ThreadStatic]
        private static RouteGeometryPointData routeGeometryPoint;
        
        /// <summary>
        /// Interpolates linearly between the two points around the distance, and clamps to the
        /// first or last altitude outside the covered range. Example: points at 0 m (altitude 100)
        /// and 200 m (altitude 110) with distance 50 give idx 1, ratio 0.25 and altitude 102.5. A
        /// distance equal to a point's distance returns that point's altitude. An empty list gives
        /// idx 0, so geometry[0] throws.
        /// </summary>
        public static double GetAltitude(List<RouteGeometryPointData> geometry, double distance)
        {
            var idx = IndexOfPointForDistance(geometry, distance);
            if (idx == 0)
                return geometry[0].Altitude;
            if (idx == geometry.Count)
                return geometry[geometry.Count - 1].Altitude;
            var ratio = VTMath.InverseLerp(geometry[idx - 1].Distance, geometry[idx].Distance, distance);
            return VTMath.Lerp(geometry[idx - 1].Altitude, geometry[idx].Altitude, ratio);
        }

        /// <summary>
        /// Returns the slope of the segment that holds the distance. A distance before the first
        /// point uses the first segment, one past the last point gives 0, and a distance exactly on
        /// point i &gt; 0 uses the segment that ends at that point.
        /// </summary>
        public static double GetSlope(List<RouteGeometryPointData> geometry, double distance)
        {
            var idx = IndexOfPointForDistance(geometry, distance);
            if (idx == 0)
                return GetSlopeAtSegment(geometry, 0);
            if (idx == geometry.Count)
                return 0;
            return GetSlopeAtSegment(geometry, idx - 1);
        }

        /// <summary>
        /// Rise over run of the segment from index to index + 1, so a 10 m climb over 200 m gives
        /// 0.05. index must be at most Count - 2. A zero-length segment gives 0 rather than a
        /// division by zero.
        /// </summary>
        public static double GetSlopeAtSegment(IReadOnlyList<RouteGeometryPointData> geometry, int index)
        {
            var p0 = geometry[index];
            var p1 = geometry[index + 1];
            var len = p1.Distance - p0.Distance;
            if (Math.Abs(len) < double.Epsilon)
                return 0;
            return (p1.Altitude - p0.Altitude) / len;
        }

        public static double MinAltitude(List<RouteGeometryPointData> geometry)
        {
            // NaN for an empty list keeps "no data" apart from any real altitude.
            if (geometry.Count == 0)
                return double.NaN;
            
            var minAltitude = double.MaxValue;
            foreach (var geometryPoint in geometry)
            {
                if (geometryPoint.Altitude < minAltitude)
                    minAltitude = geometryPoint.Altitude;
            }
            return minAltitude;
        }

        public static double MaxAltitude(List<RouteGeometryPointData> geometry)
        {
            // NaN for an empty list, matching MinAltitude.
            if (geometry.Count == 0)
                return double.NaN;
            
            var maxAltitude = double.MinValue;
            foreach (var geometryPoint in geometry)
            {
                if (geometryPoint.Altitude > maxAltitude)
                    maxAltitude = geometryPoint.Altitude;
            }
            return maxAltitude;
        }

        /// <summary>
        /// Returns index of the first route geometry point whose distance is not less than the given distance.
        /// If the method returns value between 1 and geometry.Count-1, the given distance
        /// is within segment between (i-1)-th and i-th point.
        /// If the distance is beyond all points, it returns geometry.Count.
        /// </summary>
        /// <param name="geometry">The route geometry.</param>
        /// <param name="distance">The distance to find point for.</param>
        /// <returns>Index of the point.</returns>
        public static int IndexOfPointForDistance(List<RouteGeometryPointData> geometry, double distance)
        {
            // Creates the thread's key on its first call and then reuses it; only Distance is set
            // because the comparer reads nothing else.
            var key = routeGeometryPoint ??= new RouteGeometryPointData();
            key.Distance = distance;
            // BinarySearch returns an index with equal distance, or the complement of the
            // insertion point. With distances 0, 100 and 200, a search for 150 returns ~2, which
            // flips to 2. When several points share a distance, any one of them may be found.
            var index = geometry.BinarySearch(key, DistanceComparator);
            if (index < 0)
                index = ~index;
            return index;
        }

        public static Trajectory TrajectoryForRoute(this RouteDetailData route)
        {
            // Geo points and distances are added in the same order, so index i in both lists
            // describes the same geometry point.
            var trajectory = new Trajectory();
            var list = new List<GeoPoint>();
            var distances = new List<double>();
            foreach (var geoData in route.Geometry)
            {
                list.Add(new GeoPoint(geoData.Latitude, geoData.Longitude, geoData.Altitude));
                distances.Add(geoData.Distance);
            }
            trajectory.Load(list, distances);
            return trajectory;
        }

        /// <summary>
        /// Compares points by distance only, which is what the binary search in
        /// IndexOfPointForDistance needs.
        /// </summary>
        public class GeometryDistanceComparator : IComparer<RouteGeometryPointData>
        {
            public int Compare(RouteGeometryPointData x, RouteGeometryPointData y)
            {
                return x.Distance.CompareTo(y.Distance);
            }
        }

        public static readonly GeometryDistanceComparator DistanceComparator = new GeometryDistanceComparator();

        /// <summary>
        /// Keeps only optical-flow videos when any exist, and otherwise only the others. It takes
        /// the highest quality not above the request and falls back to the lowest quality when
        /// every video is above it. With qualities 360, 720 and 1080, a request of 900 gives 720
        /// and a request of 240 gives 360. Null or empty input gives null.
        /// </summary>
        public static RouteVideoData GetVideoForQuality(IEnumerable<RouteVideoData> videos, int quality)
        {
            if (videos == null)
                return null;

            var isOFlow = videos.Any(v => v.IsOFlow);
            videos = videos.Where(v => v.IsOFlow == isOFlow);

            var fitVideo = videos.Where(v => v.Quality <= quality).OrderByDescending(q => q.Quality).FirstOrDefault();
            if (fitVideo != null)
                return fitVideo;
            var videoWithMinQuality = videos.OrderBy(q => q.Quality).FirstOrDefault();
            return videoWithMinQuality;
        }

        public static RouteVideoData GetVideoForQuality(RouteInfoData route, int quality)
        {
            return GetVideoForQuality(route.Videos, quality);
        }

        /// <summary>
        /// Starts from a copy of the route's splits, or an empty list, and appends a finish split
        /// at the route length. It removes duplicates using the split type's own equality and
        /// returns the list sorted by distance.
        /// </summary>
        public static List<RouteDetailSplitData> InitSplitsFromRoute(RouteDetailData routeDetail)
        {
            var list = routeDetail.Splits != null
                ? routeDetail.Splits.ToList()
                : new List<RouteDetailSplitData>();

            var routeFinish = new RouteDetailSplitData
            {
                Distance = routeDetail.RouteInfo.Length,
                Name = I18n.Route.Get("Finish")
            };
            if (routeDetail.RouteInfo.IsMultiLap)
            {
                // The finish lap number is the count of existing lap-finish splits, so two such
                // splits mark the finish with lap number 2.
                var lapNumber = list.Count(s => s.IsLapFinish);
                routeFinish.SetLapFinish(true, lapNumber);
            }

            list.Add(routeFinish);

            var count = list.Count;
            list = list.Distinct().ToList();
            if (count > list.Count)
            {
                // Warns at most once per app for each route id.
                Log.OncePerApp(I18n.Route.Get("DuplicateSplit"), routeDetail.Id)?
                    .Warn(I18n.Route.Get("DuplicateSplitsExistInRoute") + $": {routeDetail.Id} - {routeDetail.RouteInfo.Name}");
            }
            return list.OrderBy(s => s.Distance).ToList();
        }

        [Obsolete]
        public static SportFlags GetSupportedSportsForRoute(RouteInfoData info)
        {
            // A route suitable for both sports gives Cycling | Running, and one suitable for
            // neither gives 0.
            return (info.SuitableForCycling ? SportFlags.Cycling : 0) | (info.SuitableForRunning ? SportFlags.Running : 0);
        }
    }
}
