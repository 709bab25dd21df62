/*
 * Caches custom models loaded from asset bundle files, with one entry per file path, so each
 * bundle is loaded once and every caller gets the same model. Each public getter first finds or
 * creates the entry under a lock on the shared dictionary. Depending on the getter, it then
 * returns the cached model, awaits a load, starts a load in the background, or only reads what is
 * cached. LoadModelAsync and UnloadAsync both hold the entry's one-slot semaphore, so an unload
 * waits for a load in progress, and a second loader waits and then finds the finished result.
 * Unloading puts the entry back to NotStarted so the same path can load again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils;
using UnityEngine;

namespace PeldaRia.AR
{
    public static class ARCustomModelLoader
    {
        private static ILogger Log { get; } = SydenorLogger.GetLogger();

        /// <summary>
        /// Every read and write of this dictionary happens inside lock(items). Entries are never
        /// removed one by one; UnloadAllAndClearAsync is the only place that clears them.
        /// </summary>
        private static readonly Dictionary<string, Item> items = new();

        /// <summary>
        /// Moves NotStarted → InProgress → Succeed or Failed inside LoadModelAsync. UnloadAsync is
        /// the only way back to NotStarted, so a Failed path is not retried until it is unloaded.
        /// </summary>
        private enum LoadingStatus
        {
            NotStarted,
            InProgress,
            Succeed,
            Failed,
        }

        private class Item
        {
            public string FilePath;
            public LoadingStatus Status;
            public AssetBundle AssetBundle;
            public GameObject Model;
            /// <summary>
            /// Holds one slot, so load and unload of the same entry never overlap, while different
            /// paths load in parallel.
            /// </summary>
            public readonly SemaphoreSlim Semaphore = new(1);

            public Item(string filePath)
            {
                FilePath = filePath;
                Status = LoadingStatus.NotStarted;
            }
        }

        public static async Task<GameObject> GetModelAsync(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            var item = GetOrCreateItem(path);

            // This check runs without the semaphore as a fast path; LoadModelAsync checks again
            // after acquiring it.
            if (item.Model != null)
            {
                return item.Model;
            }

            // If another caller's load is in progress, this waits on the semaphore and then
            // returns early. A failed or already finished entry also returns early, so the result
            // is null unless a model was set.
            await LoadModelAsync(item);
            return item.Model;
        }

        /// <summary>
        /// A non-blocking variant for polling callers. Null with failed == false means "not ready
        /// yet, ask again later"; null with failed == true means the path is empty or loading
        /// failed.
        /// </summary>
        public static GameObject GetOrLoadModel(string path, out bool failed)
        {
            if (string.IsNullOrEmpty(path))
            {
                failed = true;
                return null;
            }

            var item = GetOrCreateItem(path);
            if (item.Model != null)
            {
                failed = false;
                return item.Model;
            }

            if (item.Status == LoadingStatus.Failed)
            {
                failed = true;
                return null;
            }

            // An InProgress load is left alone, so repeated polling starts at most one load per
            // entry until it is unloaded.
            if (item.Status == LoadingStatus.NotStarted)
            {
                // The task is discarded on purpose; its result is picked up by a later call that
                // finds item.Model set.
                _ = LoadModelAsync(item);
            }

            failed = false;
            return null;
        }

        /// <summary>
        /// Never starts a load; it only returns a model that is already cached, and null for
        /// unknown paths.
        /// </summary>
        public static GameObject GetModel(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            lock (items)
            {
                return items.GetValueOrDefault(path)?.Model;
            }
        }

        public static async Task UnloadAsync(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            Item item;
            lock (items)
            {
                item = items.GetValueOrDefault(path);
            }

            if (item == null)
            {
                return;
            }

            // Waits for any load in progress, so the bundle and model are not torn down halfway
            // through loading.
            await item.Semaphore.WaitAsync();
            try
            {
                item.Model = null;
                if (item.AssetBundle != null)
                {
                    // Unload(true) also destroys the objects loaded from the bundle. A bundle is
                    // only still held here if a load was interrupted, because a successful load
                    // releases it.
                    item.AssetBundle.Unload(true);
                    item.AssetBundle = null;
                }

                item.Status = LoadingStatus.NotStarted;
            }
            finally
            {
                item.Semaphore.Release();
            }
        }

        public static async Task UnloadAsync(IEnumerable<string> pathes)
        {
            await Task.WhenAll(pathes.Select(x => UnloadAsync(x)));
        }

        /// <summary>
        /// Keys are copied under the lock so the unloads can await without holding it. Entries
        /// added during the unload are cleared too, without being unloaded.
        /// </summary>
        public static async Task UnloadAllAndClearAsync()
        {
            List<string> paths;
            lock (items)
            {
                paths = new List<string>(items.Keys);
            }

            await UnloadAsync(paths);
            lock (items)
            {
                items.Clear();
            }
        }

        private static Item GetOrCreateItem(string path)
        {
            Item item;
            lock (items)
            {
                item = items.GetValueOrDefault(path);
                if (item == null)
                {
                    item = new Item(path);
                    items[path] = item;
                }
            }

            return item;
        }

        /// <summary>
        /// Gets the model with at most one load per entry: the semaphore serializes callers, and
        /// the Model and Status checks make late callers return at once. The bundle must contain
        /// exactly one asset, or the load is marked Failed.
        /// </summary>
        private static async Task LoadModelAsync(Item item)
        {
            await item.Semaphore.WaitAsync();
            try
            {
                if (item.Model != null)
                {
                    return;
                }

                if (item.Status != LoadingStatus.NotStarted)
                {
                    return;
                }

                item.Status = LoadingStatus.InProgress;

                if (item.AssetBundle == null)
                {
                    // A null bundle means the file could not be loaded; the entry stays Failed
                    // until UnloadAsync resets it.
                    item.AssetBundle = await AssetBundleUtils.LoadAssetBundleAsync(item.FilePath);
                    if (item.AssetBundle == null)
                    {
                        item.Status = LoadingStatus.Failed;
                        Log.Error("Failed load custom model asset bundle " + item.FilePath);
                        return;
                    }
                }

                var assets = await AssetBundleUtils.LoadAllAssetsAsync(item.AssetBundle);
                if (assets == null || assets.Length != 1 || assets[0] == null)
                {
                    // The bundle is unloaded together with anything it loaded, so a malformed
                    // bundle holds no memory.
                    item.AssetBundle.Unload(true);
                    item.AssetBundle = null;
                    item.Status = LoadingStatus.Failed;
                    Log.Error("Failed load custom model asset from asset bundle " + item.FilePath);
                    return;
                }

                item.Status = LoadingStatus.Succeed;

                // Release links to the asset bundle
                item.AssetBundle.Unload(false);
                // Unload(false) frees the bundle's own data but keeps the already-loaded asset
                // alive, so assets[0] can still be used as the model below.
                item.AssetBundle = null;

                item.Model = assets[0] as GameObject;
            }
            finally
            {
                item.Semaphore.Release();
            }
        }
    }
}
