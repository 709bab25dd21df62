// Stand-in for Mapbox.Unity.MapboxAccess: holds the SDK configuration JSON the app sets at
// start; no map service is reached.
namespace Mapbox.Unity
{
    public static class MapboxAccess
    {
        public static string ConfigurationJSON { get; set; }
    }
}
