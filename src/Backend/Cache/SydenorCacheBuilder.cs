/*
 * Fluent builder that collects options for a keyed cache into one SydenorCacheSetup and then
 * assembles a BasicSydenorAppCache. Each With or Without method sets one setup field or the
 * clean-up flag and returns the same builder, so calls can be chained in any order and a later
 * call for the same option wins. Build checks that a provider factory and a name exist, picks a
 * file or memory metadata provider from Persist, creates the item provider from the setup and
 * takes the cancellation and clock providers from the IoC container. The constructor is private,
 * so instances come from GetBuilder.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Cache
{
    public class SydenorCacheBuilder<T>
    {
        /// <summary>
        /// Called once per Build with the finished setup.
        /// </summary>
        private Func<SydenorCacheSetup, BaseCacheItemProvider<T>> itemProviderCreator;
        private readonly SydenorCacheSetup setup;
        /// <summary>
        /// Read only by Build, which starts a clean-up when it is set.
        /// </summary>
        private bool cleanUpOnStartUp;
        
        public SydenorCacheBuilder<T> WithDefaultItemTimeValidity(TimeSpan itemTimeValidity)
        {
            setup.DefaultItemValidityTime = itemTimeValidity;
            return this;
        }
        
        public SydenorCacheBuilder<T> WithTotalSize(long totalSize)
        {
            setup.TotalSize = totalSize;
            return this;
        }
        
        public SydenorCacheBuilder<T> WithoutSizeLimitation()
        {
            // A TotalSize of 0 is what this builder uses to express no size limit.
            setup.TotalSize = 0;
            return this;
        }
        
        public SydenorCacheBuilder<T> WithUserId(int userId)
        {
            setup.UserId = userId;
            return this;
        }
        
        public SydenorCacheBuilder<T> WithoutUser()
        {
            // A null UserId is what this builder uses to mean the cache has no user.
            setup.UserId = null;
            return this;
        }
        
        public SydenorCacheBuilder<T> WithDefaultLifeTime(TimeSpan defaultLifeTime)
        {
            setup.DefaultItemLifeTime = defaultLifeTime;
            return this;
        }
        
        public SydenorCacheBuilder<T> WithForceRefreshTimeLimit(TimeSpan forceRefreshTimeLimit)
        {
            setup.ForceRefreshTimeLimit = forceRefreshTimeLimit;
            return this;
        }
        
        public SydenorCacheBuilder<T> WithName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            setup.Name = name;
            return this;
        }

        public SydenorCacheBuilder<T> WithPersistenceParents(params string[] parents)
        {
            if (parents == null)
            {
                throw new ArgumentNullException(nameof(parents));
            }

            if (parents.Any(string.IsNullOrEmpty))
            {
                throw new ArgumentNullException("None of parents names must not be null or empty!");
            }

            // The array itself is stored, not a copy, so later changes the caller makes to it are
            // visible through the setup.
            setup.ParentDirs = parents;
            return this;
        }

        public SydenorCacheBuilder<T> WithCleanUpOnStart()
        {
            cleanUpOnStartUp = true;
            return this;
        }

        public SydenorCacheBuilder<T> WithoutCleanUpOnStart()
        {
            cleanUpOnStartUp = false;
            return this;
        }

        public SydenorCacheBuilder<T> WithPersisting()
        {
            setup.Persist = true;
            return this;
        }

        public SydenorCacheBuilder<T> WithoutPersisting()
        {
            setup.Persist = false;
            return this;
        }

        public SydenorCacheBuilder<T> WithInvalidateDataOnStartUp()
        {
            setup.InvalidateDataOnStartUp = true;
            return this;
        }

        public SydenorCacheBuilder<T> WithoutInvalidateDataOnStartUp()
        {
            setup.InvalidateDataOnStartUp = false;
            return this;
        }

        /// <summary>
        /// A null setup falls back to a fresh SydenorCacheSetup, so the Name check in Build still
        /// applies.
        /// </summary>
        private SydenorCacheBuilder(SydenorCacheSetup initSetup, Func<SydenorCacheSetup, BaseCacheItemProvider<T>> itemProviderCreator)
        {
            this.itemProviderCreator = itemProviderCreator;
            setup = initSetup ?? new SydenorCacheSetup();
        }

        public ISydenorCache<T> Build()
        {
            if (itemProviderCreator == null)
            {
                throw new ArgumentNullException(nameof(itemProviderCreator));
            }
            
            // GetBuilder accepts any name, so an empty or null name is rejected here even when
            // WithName was never called.
            if (setup == null || string.IsNullOrEmpty(setup.Name))
            {
                throw new ArgumentNullException("Name");
            }

            // Persist selects the metadata store: the file provider rewrites its file after each
            // change, while the memory provider keeps metadata only for the process lifetime.
            ISydenorCacheMetaDataProvider metaDataProvider =
                setup.Persist ? new SydenorCacheMetaDataFileProvider() : new SydenorCacheMetaDataMemoryProvider();
            
            // The provider gets the same setup object as the cache, so both see the same settings.
            // Calling Build again creates another cache that shares this setup.
            var itemProvider = itemProviderCreator(setup);
            
            var result = new BasicSydenorAppCache<T>(setup, itemProvider, metaDataProvider, IoC.Get<ICancellationTokenProvider>(),
                IoC.Get<ICurrentDateTimeProvider>());

            if (cleanUpOnStartUp)
            {
                // The clean-up task is not awaited and uses the default token, so Build returns
                // while the clean-up may still be running.
                result.CleanUpAsync().AsyncCall();
            }

            return result;
        }
        
        public static SydenorCacheBuilder<T> GetBuilder(string name, Func<SydenorCacheSetup, BaseCacheItemProvider<T>> itemProviderCreator)
        {
            // Uses a new setup holding only the name; every other option keeps its
            // SydenorCacheSetup default until a With or Without method changes it.
            return new SydenorCacheBuilder<T>(new SydenorCacheSetup {Name = name}, itemProviderCreator);
        }
    }
}
