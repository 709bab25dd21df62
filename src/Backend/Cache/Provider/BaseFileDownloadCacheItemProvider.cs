/*
 * Caches downloaded files: each cached value is the local file path, and items are fetched or
 * refreshed with DownloaderToFile from a URI that the subclass builds from the id. Subclasses
 * supply CreateFileUri and CreateLocalFileId, and the local id is placed under the setup's cache
 * directory inside the app data dir. Resolve builds fresh metadata from the current time and the
 * download's size and ETag. Refresh passes on the stored ETag and last-update time and keeps the
 * file on a not-modified result. Load only re-attaches metadata whose file still exists, and
 * direct Add or Update throws.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Cache.Provider
{
    public abstract class BaseFileDownloadCacheItemProvider : BaseCacheItemProvider<string>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private readonly string baseDataDir;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        /// <summary>
        /// Queue used by ResolveAsync; it defaults to Models when the subclass passes none.
        /// </summary>
        private readonly QueueId downloaderQueue;

        protected abstract string CreateLocalFileId(string id);
        protected abstract string CreateFileUri(string id);

        protected BaseFileDownloadCacheItemProvider(ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup, QueueId downloaderQueue = QueueId.Models) : base(setup)
        {
            // The base directory is computed once from AppConfig.DataDir, so a later change to
            // DataDir does not move files for an existing provider.
            baseDataDir = CacheSetup.CreateCachePathAbsolute(AppConfig.DataDir);
            this.currentDateTimeProvider = currentDateTimeProvider;
            this.downloaderQueue = downloaderQueue;
        }

        public override async Task<ISydenorCacheItem<string>> ResolveAsync(string id, CancellationToken ct)
        {
            string uri = CreateFileUri(id);
            string localFileId = GetLocalFileId(id);

            var downloader = new DownloaderToFile(uri, localFileId);
            var result = (await downloader.DownloadAsync(downloaderQueue, ct).ConfigureAwait(false));

            // Only a Downloaded status produces an item; any other status falls through to the
            // warning and the ArgumentException below.
            if (result.Status == DownloaderResultStatus.Downloaded)
            {
                // One timestamp fills CreatedAt, LastUpdated and LastUsed, so a new item starts
                // with all three equal. Lifetime and validity come from the setup defaults, and
                // the full local path serves as both the store id and the value.
                DateTimeOffset now = (DateTimeOffset) currentDateTimeProvider.GetNow();
                return new BasicStringCacheItem(new SydenorCacheItemSettings
                {
                    Id = id,
                    LocalStoreId = localFileId,
                    CreatedAt = now,
                    LastUpdated = now,
                    Size = downloader.ContentLength,
                    LastUsed = now,
                    ETag = downloader.ETag,
                    LifeTime = CacheSetup.DefaultItemLifeTime,
                    ValidityTime = CacheSetup.DefaultItemValidityTime,
                }, localFileId);
            }

            string msg = $"Item with id: {id} can not be downloaded status: {result.Status}, error message: [{result.ErrorCode}] {result.ErrorText}";
            Log.Warn(msg);
            // The exception message carries the downloader status, error code and error text that
            // were logged.
            throw new ArgumentException(msg);
        }

        public override async Task<ISydenorCacheItem<string>> Refresh(ISydenorCacheItem<string> item, CancellationToken ct)
        {
            string uri = CreateFileUri(item.Id);

            // The stored ETag and last-update time are handed to the downloader, and its
            // NotModified result is handled in the switch below.
            var downloader = new DownloaderToFile(uri, item.LocalStoreId)
            {
                ETag = item.ETag,
                LastModified = item.LastUpdated     
            };
            var result = (await downloader.DownloadAsync(QueueId.Models, ct).ConfigureAwait(false));

            DateTimeOffset now = (DateTimeOffset) currentDateTimeProvider.GetNow();
            // The copy keeps the same local path and gets LastUpdated and LastUsed set to now
            // before the status is checked, so both Downloaded and NotModified results carry fresh
            // timestamps. Size and ETag change only when a new body was downloaded.
            var resultItem = new BasicStringCacheItem(item, item.LocalStoreId)
            {
                LastUpdated = now,
                LastUsed = now
            };
            
            switch (result.Status)
            {
                case DownloaderResultStatus.Downloaded:
                    resultItem.ETag = downloader.ETag;
                    resultItem.Size = downloader.ContentLength;
                    return resultItem;
                case DownloaderResultStatus.NotModified://do nothing
                    return resultItem;
                default:
                    string msg = $"Item with id: {item.Id} can not be downloaded status: {result.Status}, error message: [{result.ErrorCode}] {result.ErrorText}";
                    Log.Warn(msg);
                    throw new ArgumentException(msg);
            }
        }

        public override ISydenorCacheItem<string> Load(ISydenorCacheItem itemDef)
        {
            // Returns null when the definition is null, has no id, or its file is no longer on
            // disk, so metadata without a file never becomes a live item.
            if (itemDef == null || string.IsNullOrEmpty(itemDef.Id) || !File.Exists(itemDef.LocalStoreId))
            {
                return null;
            }
            
            return new BasicStringCacheItem(itemDef, itemDef.LocalStoreId);
        }

        public override void Delete(ISydenorCacheItem item)
        {
            // Removes only the local file named by LocalStoreId.
            FileUtils.DeleteFile(item.LocalStoreId);
        }

        public override ISydenorCacheItem<string> Update(string newValue, ISydenorCacheItem oldCacheItem)
        {
            throw new NotImplementedException("Update method for file downloader provider is not implemented");
        }

        public override ISydenorCacheItem<string> Add(string id, string newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            throw new NotImplementedException("Add method for file downloader provider is not implemented");
        }

        private string GetLocalFileId(string id)
        {
            string localFileId = CreateLocalFileId(id);
            // Path.Combine places a relative id under the base dir, for example base "cache" and
            // id "a.bin" give "cache/a.bin" with the platform separator. An absolute id replaces
            // the base dir entirely.
            return Path.Combine(baseDataDir, localFileId);
        }
    }
}
