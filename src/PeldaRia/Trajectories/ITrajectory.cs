using PeldaRia.GeoMaths;
using Mapbox.Utils;

namespace PeldaRia.Trajectories
{
    /// <summary>
    /// An interface for all route trajectories.
    /// 
    /// For the purposes of this interface, a trajectory is a one-dimensional
    /// sequence of points that stores their distances from the start and
    /// elevations but not their latitude or longitude.
    /// The latter can be reconstructed by linear interpolation.
    /// </summary>
    public interface ITrajectory
    {
        /// <summary>
        /// PointCount bounds every index argument below: valid indices run 0 to PointCount - 1.
        /// </summary>
        int PointCount { get; }
        double Length { get; }
        double Climb { get; }

        // Bounding box of all points in the trajectory.
        Vector2dBounds Bounds { get; }

        // Return the biggest index 0 <= i < N where the expression
        //
        //     trajectory.GetDistanceAt(i) <= distance
        //
        // evaluates to true.
        int GetIndex(double distance);

        /// <summary>
        /// Index-based accessors read stored points; the distance-based ones take a distance from
        /// the start.
        /// </summary>
        double GetDistanceAt(int index);
        GeoPoint this[int index] { get; }
        /// <summary>
        /// Positions between stored points come from linear interpolation, e.g. distance 150 lies
        /// halfway between points at 100 and 200.
        /// </summary>
        GeoPoint GetPoint(double distance);
        GeoPoint GetPointAt(int index);
        Vector2d GetLatLon(double distance);
        Vector2d GetLatLonAt(int index);
        double GetElevation(double distance);
        /// <summary>
        /// Elevation follows the same rule: by distance it is interpolated, by index it is the
        /// stored value.
        /// </summary>
        double GetElevationAt(int index);

        // Return the bearing of the segment starting at distance[index] to
        // distance[index + 1].
        double GetBearingAt(int segment);

        // Return a smooth bearing at the given position.
        double GetBearingSmooth(double distance);
    }
}
