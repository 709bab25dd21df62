using Mapbox.Utils;

namespace PeldaRia.GeoMaths
{
    /// <summary>
    /// A place on the earth: latitude (x) and longitude (y) in degrees, and altitude in metres.
    /// </summary>
    public struct GeoPoint
    {
        public Vector2d latLon;
        public double altitude;

        public GeoPoint(double latitude, double longitude, double altitude)
        {
            latLon = new Vector2d(latitude, longitude);
            this.altitude = altitude;
        }
    }
}
