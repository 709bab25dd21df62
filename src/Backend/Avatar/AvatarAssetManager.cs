/*
 * Serves avatar asset bundles and the per-platform manifest as strings from a named, persisted
 * cache. The constructor fixes the platform directory name once, Init builds the cache around a
 * cache item provider given the bucket URL and the date provider, and both getters turn a request
 * into a platform-prefixed key before asking the cache. Init must run before either getter, which
 * throw InvalidOperationException otherwise.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Avatar.CacheItemProvider;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Assetbundles;
using PeldaRia.Logging;

namespace Sydenor.Backend.Avatar
{
    [UsedImplicitly]
    public class AvatarAssetManager : IAvatarAssetManager
    {
        /// <summary>
        /// Name the cache is built under in Init.
        /// </summary>
        private const string AssetBundleCacheName = "avatar";

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Stays null until Init runs; the getters check it, and a second Init builds a new cache
        /// and replaces it.
        /// </summary>
        private ISydenorCache<string> assetBundleCache;

        private readonly string platformDirectoryName;

        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        /// <summary>
        /// Passed as the cache's default lifetime in Init; seven days, the same as the validity
        /// time below.
        /// </summary>
        private static readonly TimeSpan AssetItemLifeTime = TimeSpan.FromDays(7);

        private static readonly TimeSpan AssetItemValidityTime = TimeSpan.FromDays(7);

        public AvatarAssetManager(ICurrentDateTimeProvider currentDateTimeProvider)
        {
            this.currentDateTimeProvider = currentDateTimeProvider;
            // Computed once here, so every key this instance builds shares the same prefix.
            this.platformDirectoryName = AssetPlatformHelper.GetString(AssetPlatformHelper.GetAssetPlatform());
        }

        public void Init(string assetBundlesBucketUrl)
        {
            // An empty string is rejected too, but is reported as ArgumentNullException rather
            // than ArgumentException.
            if (string.IsNullOrEmpty(assetBundlesBucketUrl))
            {
                throw new ArgumentNullException("assetBundlesBucketUrl", "AvatarAssetManager must be initialized with non null/empty path to asset bundles!");
            }
            // The factory lambda captures the bucket URL and date provider, so each provider the
            // cache creates uses them; the size limit comes from AppConfig and "garage" is listed
            // as the persistence parent.
            this.assetBundleCache = SydenorCacheBuilder<string>.GetBuilder(AssetBundleCacheName, (SydenorCacheSetup setup) => new BasicAvatarAssetCacheItemProvider(assetBundlesBucketUrl, currentDateTimeProvider, setup)).WithoutUser()
                .WithDefaultLifeTime(AssetItemLifeTime)
                .WithDefaultItemTimeValidity(AssetItemValidityTime)
                .WithTotalSize(AppConfig.AvatarAssetsTotalSize)
                .WithCleanUpOnStart()
                .WithPersisting()
                .WithPersistenceParents(new string[] { "garage" })
                .Build();
        }

        public async Task<string> GetManifestAsync(CancellationToken ct = default(CancellationToken))
        {
            if (this.assetBundleCache == null)
            {
                throw new InvalidOperationException("AvatarAssetManager must be initialized using the Init() function before use!");
            }
            // The manifest key repeats the platform name, so a platform directory P gives the key
            // "P/P".
            string key = this.platformDirectoryName + "/" + this.platformDirectoryName;
            return await this.assetBundleCache.GetAsync(key, ct).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<string> GetAssetBundleAsync(string id, CancellationToken ct = default(CancellationToken))
        {
            if (this.assetBundleCache == null)
            {
                throw new InvalidOperationException("AvatarAssetManager must be initialized using the Init() function before use!");
            }
            // The id is appended as given, with no validation: id "42" on platform P becomes
            // "P/42".
            string key = this.platformDirectoryName + "/" + id;
            return await this.assetBundleCache.GetAsync(key, ct).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task ClearAsync()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Try to clear asset bundle cache.");
            }
            // There is no Init check here; on an uninitialized manager the failure is caught below
            // and only logged as a warning.
            try
            {
                await assetBundleCache.DeleteAllAsync(default(CancellationToken));
                Log.Info("Asset bundle cache was cleared");
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Asset bundle cache can not be cleared, cause:{e.Message}");
            }
        }
    }
}
