/*
 * The two kinds of cache query: a normal get and a get that forces a refresh.
 */
namespace Sydenor.Backend.Cache.Model
{
    internal enum CacheItemQueryType
    {
        Get = 0,
        ForceRefreshedGet
    }
}
