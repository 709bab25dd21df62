/*
 * An internal cache resolver for items of T. Queries and manipulations are async and take a
 * CacheItemQuery or a CacheManipulation. Count, Contains and GetInstantly answer synchronously by
 * string id.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Cache
{
    // ReSharper disable once CheckNamespace
    internal interface ICacheItemSyncResolver<T>
    {
        Task<ISydenorCacheItem<T>> QueryAsync(CacheItemQuery query, CancellationToken ct = default);
        Task ManipulateCacheAsync(CacheManipulation manipulation, CancellationToken ct = default);
        int Count { get; }
        bool Contains(string id);
        ISydenorCacheItem<T> GetInstantly(string id);
    }
}
