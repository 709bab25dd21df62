using System;

namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// The bookkeeping of one cache item without its value: when it was made, updated and last
    /// used, how long it stays valid and is kept, its size, ETag and where it is stored.
    /// </summary>
    public class SydenorCacheItemSettings : ISydenorCacheItem
    {
        public string Id { get; set; }
        public string LocalStoreId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset LastUpdated { get; set; }
        public long Size { get; set; }
        public DateTimeOffset LastUsed { get; set; }
        public TimeSpan LifeTime { get; set; }
        public TimeSpan ValidityTime { get; set; }
        public string ETag { get; set; }
        public bool IsInvalidated { get; set; }
    }

    /// <summary>
    /// Cache metadata as stored in a cache's metadata file, one entry per item.
    /// </summary>
    public class SydenorCacheMetaDataItem : SydenorCacheItemSettings
    {
        public SydenorCacheMetaDataItem()
        {
        }

        public SydenorCacheMetaDataItem(ISydenorCacheItem item)
        {
            Id = item.Id;
            LocalStoreId = item.LocalStoreId;
            CreatedAt = item.CreatedAt;
            LastUpdated = item.LastUpdated;
            Size = item.Size;
            LastUsed = item.LastUsed;
            LifeTime = item.LifeTime;
            ValidityTime = item.ValidityTime;
            ETag = item.ETag;
            IsInvalidated = item.IsInvalidated;
        }
    }
}
