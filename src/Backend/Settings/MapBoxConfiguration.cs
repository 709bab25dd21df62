/*
 * Fixed JSON settings for the map client: a token, zero-sized memory and file caches, a timeout of
 * 30 and no cache auto-refresh.
 */
namespace Sydenor.Backend.Settings
{
    public static class MapBoxConfiguration
    {
        public static readonly string Config = @"{
  ""AccessToken"": ""YOUR_MAPBOX_ACCESS_TOKEN"",
  ""MemoryCacheSize"": 0,
  ""FileCacheSize"": 0,
  ""DefaultTimeout"": 30,
  ""AutoRefreshCache"": false
}";
    }
}
