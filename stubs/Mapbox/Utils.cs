// Stand-in for Mapbox.Utils: double-precision 2D vectors (latitude, longitude), bounds made of
// two of them, and double maths helpers.
namespace Mapbox.Utils
{
    /// <summary>
    /// A pair of doubles; for positions x is latitude and y longitude.
    /// </summary>
    public struct Vector2d
    {
        public double x;
        public double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// A box given by its south-west and north-east corners.
    /// </summary>
    public struct Vector2dBounds
    {
        public Vector2d SouthWest;
        public Vector2d NorthEast;

        public Vector2dBounds(Vector2d southWest, Vector2d northEast)
        {
            SouthWest = southWest;
            NorthEast = northEast;
        }
    }

    public static class Mathd
    {
        public static double Clamp(double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static double Clamp01(double value)
        {
            return Clamp(value, 0, 1);
        }
    }
}
