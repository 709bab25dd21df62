/*
 * Serves categories and per-category items from local storage and refreshes them from the API
 * through two cache-sync objects. Categories sync every day and items every hour, or every minute
 * when AppConfig.AlwaysRefreshFromApi is set. An in-memory Items list mirrors the items DAO: the
 * constructor loads it and subscribes to SavedEvent, and every save replaces its contents. An item
 * refresh merges the API result into storage with the category's membership updated. It then
 * prunes items not refreshed for 90 days and, if more than 200 remain, the oldest ones, marking
 * their categories expired. Subclasses supply the API operations and the messages published after
 * each refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Category
{
    public abstract class CategoryItemsManager<T> : EventAggregatorSubscriber, ICachedData where T : CategoryItemDataBase, new()
    {
        public const int MaxNumberOfCachedItems = 200;
        protected static readonly TimeSpan CacheValidTimeSpan = TimeSpan.FromDays(90);
        private static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);

        private static TimeSpan CategorySyncSpan => AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromDays(1);
        protected static TimeSpan DataSyncSpan => AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromHours(1);

        private readonly CacheSync<int, IReadOnlyList<T>> categoryItemsDataCacheSync;
        private readonly CacheSyncOne<IReadOnlyList<CategoryData>> categoryCacheSync;
        /// <summary>
        /// Earliest time the age check can find something to remove. Before it, TryClearCachedData
        /// returns without touching storage unless forced.
        /// </summary>
        private DateTime nextCacheInvalidationCheck;

        private readonly CategoryDao categoryDao;

        protected CategoryItemsDao<T> ItemsDao { get; }

        /// <summary>
        /// Mirror of the stored items, rebuilt from the dictionary passed with each SavedEvent.
        /// </summary>
        protected readonly List<T> Items;

        protected abstract ApiOperation<IReadOnlyList<T>> GetCategoryItemsApiOperation(int categoryId);

        protected abstract ApiOperationGetCategories GetCategoriesApiOperation { get; }

        protected abstract void PublishMessageAfterRefreshCategories(IReadOnlyList<CategoryData> categories);

        protected abstract void PublishMessageAfterRefreshCategoriesByCategoryId(int categoryId, IReadOnlyList<T> itemsList);

        protected CategoryItemsManager(CategoryDao categoryDao, CategoryItemsDao<T> itemsItemsDao) : base()
        {
            this.categoryDao = categoryDao;
            ItemsDao = itemsItemsDao;
            ItemsDao.SavedEvent += OnItemsSaved;
            Items = ItemsDao.Load();

            // Categories are read through categoryDao and refreshed by RefreshCategories. Items
            // per category are read from the in-memory mirror and refreshed by
            // RefreshCategorizedDataByCategoryId.
            categoryCacheSync = new CacheSyncOne<IReadOnlyList<CategoryData>>(categoryDao.LoadCategories,
                RefreshCategories, CategorySyncSpan);

            categoryItemsDataCacheSync = new CacheSync<int, IReadOnlyList<T>>(GetCachedItemsByCategory,
                RefreshCategorizedDataByCategoryId,
                DataSyncSpan);
        }

        public IReadOnlyList<T> GetCategoryItems(int categoryId, out bool expired)
        {
            // The expired flag is read before Get is called, so it reports the state from before
            // that call.
            expired = IsCategoryExpired(categoryId);
            return categoryItemsDataCacheSync.Get(categoryId);
        }

        public void SetCategoryExpired(int categoryId) => categoryItemsDataCacheSync.SetExpired(categoryId);

        public bool IsCategoryExpired(int categoryId) => categoryItemsDataCacheSync.IsExpired(categoryId);

        public virtual IReadOnlyList<CategoryData> GetCategories(out bool expired)
        {
            expired = AreCategoriesExpired();
            return categoryCacheSync.Get();
        }

        public bool AreCategoriesExpired() => categoryCacheSync.IsExpired();

        /// <summary>
        /// Removes the stored categories and items, then marks both caches expired so neither
        /// counts as fresh.
        /// </summary>
        public virtual void ClearCachedData()
        {
            categoryDao.RemoveAll();
            ItemsDao.RemoveAll();

            categoryCacheSync.SetExpired();
            categoryItemsDataCacheSync.SetExpiredAll();
        }

        protected async Task<IReadOnlyList<CategoryData>> RefreshCategories()
        {
            IReadOnlyList<CategoryData> categories = await GetCategoriesApiOperation.SendAsync().ConfigureAwait(false);

            // Categories are saved only when the API returned a list, but the message is published
            // and the result returned even when it is null.
            if (categories != null)
            {
                this.categoryDao.SaveCategories(categories);
            }

            PublishMessageAfterRefreshCategories(categories);

            return categories;
        }

        protected List<T> GetCachedItemsByCategory(int categoryId) => GetCachedItems(item => item.Categories.Contains(categoryId));

        protected List<T> GetCachedItems(Func<T, bool> filter = null) =>
            filter != null
                ? Items.Where(filter).ToList()
                : Items.ToList();

        /// <summary>
        /// The first pass deletes items older than 90 days and records the refresh times of the
        /// rest; Delete returns the number of items left. If more than 200 remain, a second pass
        /// removes the oldest items until 200 are left.
        /// </summary>
        protected virtual List<int> TryClearCachedData(bool force = false)
        {
            var removeIds = new List<int>(0);
            DateTime now = DateTimeUtils.Now;
            if (force == false && nextCacheInvalidationCheck > now)
            {
                return removeIds;
            }

            var lastRefreshed = new List<DateTime>();
            DateTime minLastRefreshed = now;
            int totalItems = ItemsDao.Delete(d =>
            {
                bool invalid = (now - d.LastRefreshed) > CacheValidTimeSpan;

                if (invalid)
                {
                    removeIds.Add(d.Id);
                    d.Categories.ForEach(SetCategoryExpired);
                }
                else
                {
                    lastRefreshed.Add(d.LastRefreshed);

                    if (d.LastRefreshed < minLastRefreshed)
                    {
                        minLastRefreshed = d.LastRefreshed;
                    }
                }

                return invalid;
            });

            // Example: 203 items remain, so toRemoveCount is 3 and the third-oldest refresh time
            // becomes the cutoff. The second delete removes up to 3 items refreshed at or before
            // that time, counting down so that ties beyond the count are kept.
            if (totalItems > MaxNumberOfCachedItems)
            {
                lastRefreshed.Sort();
                int toRemoveCount = totalItems - MaxNumberOfCachedItems;
                minLastRefreshed = lastRefreshed[toRemoveCount - 1];
                ItemsDao.Delete(d =>
                {
                    if (toRemoveCount <= 0 || d.LastRefreshed > minLastRefreshed)
                    {
                        return false;
                    }

                    toRemoveCount--;
                    d.Categories.ForEach(SetCategoryExpired);
                    return true;
                });
            }

            // The next age check falls when the oldest surviving item turns 90 days old. With no
            // items left, minLastRefreshed is still now, so the check falls 90 days from now.
            // After a size prune, it is based on the cutoff time instead.
            nextCacheInvalidationCheck = minLastRefreshed + CacheValidTimeSpan;

            return removeIds;
        }

        protected override void DoDisposeUnmanaged()
        {
            if (ItemsDao != null)
            {
                // Unsubscribes so the DAO no longer calls back into a disposed manager.
                ItemsDao.SavedEvent -= OnItemsSaved;
            }

            base.DoDisposeUnmanaged();
        }

        protected virtual void OnItemsSaved(object sender, Dictionary<int, T> savedItems)
        {
            // Saves of refreshes that end on different threads rebuild the mirror one at a time.
            lock (Items)
            {
                // Cleared and refilled because each save event carries the full stored dictionary,
                // not only the changed items.
                Items.Clear();
                if (savedItems != null)
                {
                    Items.AddRange(savedItems.Values);
                }
            }
        }

        private async Task<IReadOnlyList<T>> RefreshCategorizedDataByCategoryId(int categoryId, CancellationToken token)
        {
            // Passes the cache-sync cancellation token to the API call.
            IReadOnlyList<T> items = await GetCategoryItemsApiOperation(categoryId).SendAsync(token).ConfigureAwait(false);

            if (items != null)
            {
                UpdateItemsCache(items, categoryId);
            }

            PublishMessageAfterRefreshCategoriesByCategoryId(categoryId, items);

            return items;
        }

        /// <summary>
        /// Forces the clean-up when storing pushed the count over 200. Otherwise the clean-up runs
        /// only once its next check time has passed.
        /// </summary>
        private void UpdateItemsCache(IReadOnlyList<T> items, int categoryId)
        {
            bool clear = false;
            if (items != null)
            {
                int totalItems = ItemsDao.AddOrUpdate(items, categoryId);
                clear = totalItems > MaxNumberOfCachedItems;
            }

            TryClearCachedData(clear);
        }
    }
}
