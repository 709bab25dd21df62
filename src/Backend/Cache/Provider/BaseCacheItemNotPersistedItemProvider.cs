/*
 * Base for item providers whose values exist only in memory. Load returns null for every
 * definition, so nothing is restored from persisted metadata, and Delete has nothing to remove.
 */
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Cache.Provider
{
    public abstract class BaseCacheItemNotPersistedItemProvider<T> : BaseCacheItemProvider<T>
    {
        protected BaseCacheItemNotPersistedItemProvider(SydenorCacheSetup setup) : base(setup)
        {
        }

        public override ISydenorCacheItem<T> Load(ISydenorCacheItem itemDef)
        {
            return default;
        }

        public override void Delete(ISydenorCacheItem item)
        {
        }
    }
}
