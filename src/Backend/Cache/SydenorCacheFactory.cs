/*
 * Static entry points for creating caches: simple typed caches, single-value caches split into
 * struct and class variants, and the builder for the full keyed cache.
 */
using System;
using Sydenor.Backend.Cache.Common;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;

namespace Sydenor.Backend.Cache
{
    public static class SydenorCacheFactory
    {
        public static ISimpleTypedSydenorCache<T> CreateSimpleTypedCache<T>()
        {
            return new BasicSimpleTypedSydenorCache<T>();
        }

        public static ISimpleOneItemSydenorCache<T> CreateSimpleOneItemStructTypedCache<T>() where T: struct
        {
            // Among structs only int is supported. The cast through object lets the int-specific
            // cache be returned as ISimpleOneItemSydenorCache<T>, and any other struct throws
            // NotImplementedException when called.
            if (typeof(T) == typeof(int))
            {
                return (ISimpleOneItemSydenorCache<T>) (object) new IntInterlockedSimpleOneItemSydenorCache();
            }

            throw new NotImplementedException("ISimpleOneItemSydenorCache is not implemented for: " + typeof(T).Name);
        }

        public static ISimpleOneItemSydenorCache<T> CreateSimpleOneItemTypedCache<T>() where T: class
        {
            return new RefInterlockedSimpleOneItemSydenorCache<T>();
        }

        public static SydenorCacheBuilder<T> CreateAdvanceSydenorCacheBuilder<T>(string name, Func<SydenorCacheSetup, BaseCacheItemProvider<T>> itemProviderCreator)
        {
            // The name is passed on unchecked; Build throws later if it is null or empty.
            return SydenorCacheBuilder<T>.GetBuilder(name, itemProviderCreator);
        }
    }
}
