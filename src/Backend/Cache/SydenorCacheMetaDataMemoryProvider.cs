/*
 * Holds cache item metadata in an in-memory list that one private lock guards. Every public entry
 * point takes the lock, calls the matching virtual Internal method and returns an
 * already-completed Task, so the async interface is met without any real asynchrony. Each Internal
 * method returns true only when the list or an item's flag actually changed. Lookups hand back the
 * stored item objects, while Init returns a copy of the list itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Cache
{
    /// <summary>
    /// Keeps a cache's item metadata in memory, one entry per item id. Each change goes through
    /// an Internal method that reports whether anything changed, so a subclass can persist it.
    /// </summary>
    public class SydenorCacheMetaDataMemoryProvider : ISydenorCacheMetaDataProvider
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// One lock for all access to Items. The Internal methods run while the public caller
        /// already holds it.
        /// </summary>
        private readonly object sync = new object();

        protected static bool Debug => Log.IsDebugEnabled && AppConfig.DebugCaching;

        /// <summary>
        /// Shared with subclasses. AddOrUpdateInternal keeps at most one entry for each id it
        /// writes.
        /// </summary>
        protected List<ISydenorCacheItem> Items;

        public SydenorCacheMetaDataMemoryProvider() : this(new List<ISydenorCacheItem>())
        {
        }

        public SydenorCacheMetaDataMemoryProvider(List<ISydenorCacheItem> initItems)
        {
            // A null list gives an empty one. A non-null list is kept by reference, so the
            // caller's list and this provider share it.
            Items = initItems ?? new List<ISydenorCacheItem>();
        }

        /// <summary>
        /// Memory metadata has no source; the items it holds are returned.
        /// </summary>
        public virtual List<ISydenorCacheItem> Init(string source)
        {
            lock (sync)
            {
                // The copy lets the caller enumerate after the lock is released, but the entries
                // are the stored objects.
                return Items.ToList();
            }
        }

        public Task AddOrUpdate(ISydenorCacheItem item)
        {
            lock (sync)
            {
                AddOrUpdateInternal(new[] { item });
            }
            return Task.CompletedTask;
        }

        public Task Delete(ISydenorCacheItem item)
        {
            lock (sync)
            {
                DeleteInternal(new[] { item });
            }
            return Task.CompletedTask;
        }

        public Task DeleteAll(IEnumerable<ISydenorCacheItem> items)
        {
            lock (sync)
            {
                // Materialising inside the lock means a sequence that is a query over Items is
                // fully read before RemoveAll changes the list, which would otherwise break its
                // enumeration.
                DeleteInternal(items.ToList());
            }
            return Task.CompletedTask;
        }

        public Task DeleteItemsInvalidateOthersAsync(IEnumerable<ISydenorCacheItem> items)
        {
            lock (sync)
            {
                DeleteItemsInvalidateOthersInternal(items.ToList());
            }
            return Task.CompletedTask;
        }

        public Task<ISydenorCacheItem> TryGetItemAsync(string id)
        {
            lock (sync)
            {
                // Returns the stored object itself, so setting IsInvalidated on it changes the
                // cached metadata. Returns null when no id matches.
                return Task.FromResult(Items.FirstOrDefault(i => i.Id == id));
            }
        }

        public Task InvalidateAllAsync()
        {
            lock (sync)
            {
                // Invalidation only flips flags, so the snapshot and the live list hold the same
                // items.
                InvalidateItemsInternal(Items.ToList());
            }
            return Task.CompletedTask;
        }

        public Task InvalidateItemAsync(string id)
        {
            lock (sync)
            {
                InvalidateItemsInternal(Items.Where(i => i.Id == id).ToList());
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores a copy of each item's metadata, replacing the entry with the same id.
        /// </summary>
        protected virtual bool AddOrUpdateInternal(IEnumerable<ISydenorCacheItem> itemsToAdd)
        {
            bool changed = false;
            foreach (var item in itemsToAdd)
            {
                // RemoveAll drops every entry with this id, duplicates included, and Add appends.
                // An update therefore moves the item to the end of the list.
                Items.RemoveAll(i => i.Id == item.Id);
                Items.Add(new SydenorCacheMetaDataItem(item));
                // Any non-empty input reports a change, even when the stored values are identical.
                changed = true;
            }
            return changed;
        }

        protected virtual bool DeleteInternal(IEnumerable<ISydenorCacheItem> itemsToDelete)
        {
            bool changed = false;
            foreach (var item in itemsToDelete)
            {
                // |= keeps the result true once any removal happened. Ids that are not present
                // change nothing.
                changed |= Items.RemoveAll(i => i.Id == item.Id) > 0;
            }
            return changed;
        }

        /// <summary>
        /// Removes the given items and marks every remaining one invalidated.
        /// </summary>
        protected virtual bool DeleteItemsInvalidateOthersInternal(IEnumerable<ISydenorCacheItem> itemsToDelete)
        {
            // The result is true if either step changed something. For example, deleting an absent
            // id while all the others are already invalidated returns false.
            bool changed = DeleteInternal(itemsToDelete);
            foreach (var item in Items)
            {
                if (!item.IsInvalidated)
                {
                    item.IsInvalidated = true;
                    changed = true;
                }
            }
            return changed;
        }

        protected virtual bool InvalidateItemsInternal(IEnumerable<ISydenorCacheItem> items)
        {
            bool changed = false;
            foreach (var item in items)
            {
                // Items that are already invalidated are skipped, so the result counts only real
                // flag changes, and an empty input returns false.
                if (!item.IsInvalidated)
                {
                    item.IsInvalidated = true;
                    changed = true;
                }
            }
            return changed;
        }
    }
}
