/*
 * A cache job is either a query or a manipulation.
 */
namespace Sydenor.Backend.Cache.Model
{
    internal enum CacheJobType
    {
        Query = 0,
        Manipulation
    }
}
