namespace Sydenor.Backend.Common.Model
{
    /// <summary>
    /// A point on the earth in degrees (WGS 84).
    /// </summary>
    public class GpsLocation
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
