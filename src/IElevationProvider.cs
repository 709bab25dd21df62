/// <summary>
/// Contract mapping a latitude and longitude to a double elevation.
/// </summary>
public interface IElevationProvider
 {
     double GetElevation(double lat, double lon);
 }
