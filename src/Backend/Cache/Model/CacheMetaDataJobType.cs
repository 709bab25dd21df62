/*
 * The kinds of job the cache metadata store can run.
 */
namespace Sydenor.Backend.Cache.Model
{
    internal enum CacheMetaDataJobType
    {
        AddOrUpdate = 0,
        Delete,
        DeleteItemsAndInvalidateOthers,
        QueryItem,
        Invalidate
    }
}
