using System;

namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// A cache item: a value with the bookkeeping copied from the given settings or older item.
    /// </summary>
    public class BasicCacheItem<T> : ISydenorCacheItem<T>
    {
        private readonly T value;

        public BasicCacheItem(ISydenorCacheItem settings, T value)
        {
            this.value = value;
            Id = settings.Id;
            LocalStoreId = settings.LocalStoreId;
            CreatedAt = settings.CreatedAt;
            LastUpdated = settings.LastUpdated;
            Size = settings.Size;
            LastUsed = settings.LastUsed;
            LifeTime = settings.LifeTime;
            ValidityTime = settings.ValidityTime;
            ETag = settings.ETag;
            IsInvalidated = settings.IsInvalidated;
        }

        public string Id { get; }
        public string LocalStoreId { get; }
        public DateTimeOffset CreatedAt { get; }
        public DateTimeOffset LastUpdated { get; set; }
        public long Size { get; set; }
        public DateTimeOffset LastUsed { get; set; }
        public TimeSpan LifeTime { get; }
        public TimeSpan ValidityTime { get; }
        public string ETag { get; set; }
        public bool IsInvalidated { get; set; }

        public T Get()
        {
            return value;
        }
    }

    /// <summary>
    /// A cache item whose value is a string, such as the local path of a downloaded file.
    /// </summary>
    public class BasicStringCacheItem : BasicCacheItem<string>
    {
        public BasicStringCacheItem(ISydenorCacheItem settings, string value) : base(settings, value)
        {
        }
    }
}
