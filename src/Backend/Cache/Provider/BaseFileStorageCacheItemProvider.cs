/*
 * Base for providers whose values are persisted through a CachedItemDao rooted at the setup's
 * relative cache path; Delete removes the stored JSON for the item's id.
 */
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Cache.Provider
{
    public abstract class BaseFileStorageCacheItemProvider<T> : BaseCacheItemProvider<T>
    {
        public override void Delete(ISydenorCacheItem item)
        {
            ItemDao.Delete(item.Id);
        }
        
        protected ICachedItemDao<T> ItemDao { get; }

        protected BaseFileStorageCacheItemProvider(SydenorCacheSetup setup) : base(setup)
        {
            ItemDao = new CachedItemDao<T>(setup.GetCachePathRelative());
        }
    }
}
