/*
 * Provides a generic keyed cache that passes every read and write to one
 * BasicCacheItemSyncResolver, built in the constructor from the setup, item provider, metadata
 * provider, cancellation provider and clock. Reads go through QueryAsync with a normal or
 * force-refresh query, or through GetInstantly for a synchronous lookup. Writes, deletions,
 * invalidations and clean-ups are each wrapped as a CacheManipulation and sent to
 * ManipulateCacheAsync. The class keeps no state of its own besides the resolver, and most
 * operations only add debug logging around the resolver call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;

namespace Sydenor.Backend.Cache
{
    public class BasicSydenorAppCache<T> : ISydenorCache<T>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly ICacheItemSyncResolver<T> resolver;

        /// <summary>
        /// Both the logger's debug level and the DebugCaching app setting must be on; they are read
        /// again on every access, so switching either at runtime takes effect on the next call.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && Settings.AppConfig.DebugCaching;
        
        public BasicSydenorAppCache(SydenorCacheSetup setup, 
            ISydenorCacheItemProvider<T> itemProvider, 
            ISydenorCacheMetaDataProvider metaDataProvider,
            ICancellationTokenProvider cancellationTokenProvider,
            ICurrentDateTimeProvider currentDateTimeProvider)
        {
            // The resolver is created here and never replaced, so every cache instance has its own
            // item store and metadata.
            resolver = new BasicCacheItemSyncResolver<T>(setup, itemProvider, metaDataProvider, cancellationTokenProvider, currentDateTimeProvider);
        }
        
        public int Count => resolver.Count;

        public async Task<T> GetAsync(string id, CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug("Try to get item with id: {Id} | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
            }
            ISydenorCacheItem<T> item;
            try
            {
                item = await resolver.QueryAsync(CacheItemQuery.GetQuery(id), ct).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // A cancellation is rethrown untouched, so cancelling a read never removes the
                // entry.
                if (e is OperationCanceledException)
                {
                    throw;
                }

                // Any other failure first deletes the entry for this id and then rethrows the
                // original exception, so a broken item is not served again. If the deletion itself
                // throws, that exception propagates instead of the original one.
                await resolver.ManipulateCacheAsync(new CacheManipulation(CacheManipulationType.DeleteItem, id), ct);
                throw;
            }
            
            if (Debug)
            {
                Log.Debug("Got item with id: {Id} | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
            }
            // The token is checked again after the query, so a token cancelled while the resolver
            // was working still ends in OperationCanceledException rather than a returned value.
            ct.ThrowIfCancellationRequested();
            return item.Get();
        }

        public T Get(string id)
        {
            if (Debug)
            {
                Log.Debug("Try to instant get item with id: {Id} | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
            }
            // Synchronous lookup through the resolver; the null check below covers the case where
            // it has no item for the id.
            ISydenorCacheItem<T> item = resolver.GetInstantly(id);
            if (Debug)
            {
                Log.Debug("The end of instant get item with id: {Id} | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
            }
            // With no item the caller gets default(T), for example null for a reference type or 0
            // for int, which cannot be told apart from a stored default value.
            return item == null ? default : item.Get();
        }

        /// <summary>
        /// There is no catch here, so unlike GetAsync a failed forced refresh leaves the entry in
        /// the cache.
        /// </summary>
        public async Task<T> GetForceRefreshAsync(string id, CancellationToken ct = default)
        {
            ISydenorCacheItem<T> item = await resolver.QueryAsync(CacheItemQuery.ForceRefreshedGetQuery(id), ct).ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();
            return item.Get();
        }

        public async Task DeleteItemAsync(string id, CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug("Try to delete item by id: {Id} | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
            }
            await resolver.ManipulateCacheAsync(new CacheManipulation(CacheManipulationType.DeleteItem, id), ct).ConfigureAwait(false);
            if (Debug)
            {
                Log.Debug("Item with id: {Id} was deleted | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
            }
        }

        public async Task DeleteAllAsync(CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug("Try to delete all items | ThreadId: {ThreadId}", Thread.CurrentThread.ManagedThreadId);
            }
            await resolver.ManipulateCacheAsync(new CacheManipulation(CacheManipulationType.DeleteAll), ct).ConfigureAwait(false);
            if (Debug)
            {
                Log.Debug("All items were deleted | ThreadId: {ThreadId}", Thread.CurrentThread.ManagedThreadId);
            }
        }

        public async Task InvalidateAllAsync(CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug("Try to invalidate all items | ThreadId: {ThreadId}", Thread.CurrentThread.ManagedThreadId);
            }
            await resolver.ManipulateCacheAsync(new CacheManipulation(CacheManipulationType.InvalidateAll), ct).ConfigureAwait(false);
            if (Debug)
            {
                Log.Debug("All items were invalidate | ThreadId: {ThreadId}", Thread.CurrentThread.ManagedThreadId);
            }
        }
        
        public async Task InvalidateAsync(string id, CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug("Try to invalidate item id: {Id} | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
            }
            await resolver.ManipulateCacheAsync(new CacheManipulation(CacheManipulationType.InvalidateItem, id), ct).ConfigureAwait(false);
            if (Debug)
            {
                Log.Debug("Item was id: {Id} invalidated | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
            }
        }
        
        public async Task<T> AddOrUpdateAsync(string id, T data, CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug("Try to add or update item id: {Id} | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
            }
            await resolver.ManipulateCacheAsync(new AddOrUpdateCacheManipulation<T>(id, data), ct).ConfigureAwait(false);
            if (Debug)
            {
                Log.Debug("Item was added or updated id: {Id} | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
            }
            // Returns the given data as it was passed in, without reading it back from the cache.
            return data;
        }

        public async Task<T> AddOrUpdateAsync(string id, Func<T, Task<T>> updateFnc, CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug("Try to add or update item id: {Id} | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
            }
            await resolver.ManipulateCacheAsync(new AddOrUpdateCacheManipulation<T>(id, updateFnc), ct).ConfigureAwait(false);
            if (Debug)
            {
                Log.Debug("Item was added or updated id: {Id} | ThreadId: {ThreadId}", id, Thread.CurrentThread.ManagedThreadId);
            }
            // The function overload reads the stored value back through GetAsync, so the caller
            // sees what the cache holds after the update. This is a second query, and a failure
            // there deletes the item as GetAsync does.
            return await GetAsync(id, ct).ConfigureAwait(false);
        }

        public bool Exist(string id)
        {
            // Answers from the resolver alone; nothing is loaded or refreshed.
            return resolver.Contains(id);
        }

        public async Task CleanUnusedItemsAsync(CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug("Try to clean unused items | Thread: {ThreadId}", Thread.CurrentThread.ManagedThreadId);
            }
            await resolver.ManipulateCacheAsync(new CacheManipulation(CacheManipulationType.CleanUnused), ct).ConfigureAwait(false);
            if (Debug)
            {
                Log.Debug("Unused items was clean up | Thread: {ThreadId}", Thread.CurrentThread.ManagedThreadId);
            }
        }

        public async Task CleanOversizeItemsAsync(CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug("Try to clean oversize items | ThreadId: {ThreadId}", Thread.CurrentThread.ManagedThreadId);
            }
            await resolver.ManipulateCacheAsync(new CacheManipulation(CacheManipulationType.CheckAndClearOverSize), ct).ConfigureAwait(false);
            if (Debug)
            {
                Log.Debug("Oversize items was clean up | ThreadId: {ThreadId}:", Thread.CurrentThread.ManagedThreadId);
            }
        }

        public async Task CleanUpAsync(CancellationToken ct = default)
        {
            // Unused items are removed first, so the oversize check runs on the smaller cache.
            // Both steps are awaited in order, and if the first throws, the second does not run.
            await CleanUnusedItemsAsync(ct).ConfigureAwait(false);
            await CleanOversizeItemsAsync(ct).ConfigureAwait(false);
        }

    }
}
