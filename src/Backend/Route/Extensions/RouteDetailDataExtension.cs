/*
 * Provides two checks on route details: a hash string over the geometry and video points after
 * fastJSON serialization, and a test that the route length, the last geometry point and the last
 * video point agree.
 */
using System.Linq;
using Sydenor.Backend.Route.Detail;
using PeldaRia.Backend.Utils;
using fastJSON;

namespace Sydenor.Backend.Route.Extensions
{
    public static class RouteDetailDataExtension
    {
        public static string GeoAndVideoHash(this RouteDetailData data)
        {
            // The two lists are serialized and concatenated before hashing, so a change to any
            // point, or to the list order, gives a different hash.
            return InsecureHasher.HashUtf8(JSON.ToJSON(data.Geometry) + JSON.ToJSON(data.VideoPoints));
        }

        public static bool CheckRouteConsistency(this RouteDetailData routeDetail)
        {
            if (routeDetail?.RouteInfo == null) return false;
            // Details with no route info, or with fewer than two geometry points, are rejected
            // outright.
            if (routeDetail.Geometry == null || routeDetail.Geometry.Count < 2) return false;

            // Uses exact double equality, so a Length of 12000.0 against a last point of 11999.9
            // fails.
            bool isGeoConsistent =
                routeDetail.RouteInfo.Length == routeDetail.Geometry.Last().Distance;

            if (!routeDetail.RouteInfo.HasVideo)
            {
                return isGeoConsistent;
            }

            // A route that has video must also have at least two video points.
            if (routeDetail.VideoPoints == null || routeDetail.VideoPoints.Count < 2) return false;

            //ar route
            if (routeDetail.RouteInfo.IsAr)
            {
                return isGeoConsistent &&
                       routeDetail.VideoPoints.Last().Distance == routeDetail.RouteInfo.Length;
            }

            return isGeoConsistent &&
                   routeDetail.VideoPoints.Last().Distance <= routeDetail.RouteInfo.Length;
        }
    }
}
