/*
 * Metadata for a cache item: ids, creation, update and use times, a size in long, lifetime and
 * validity spans, an ETag, and an invalidated flag.
 */
using System;

namespace Sydenor.Backend.Cache
{
    public interface ISydenorCacheItem
    {
        string Id { get; }
        string LocalStoreId { get; }
        DateTimeOffset CreatedAt { get; }
        DateTimeOffset LastUpdated { get; set; }
        long Size { get; set; }
        DateTimeOffset LastUsed { get; set; }
        TimeSpan LifeTime { get; }
        TimeSpan ValidityTime { get; }
        string ETag { get; set; }
        bool IsInvalidated { get; set; }
    }
}
