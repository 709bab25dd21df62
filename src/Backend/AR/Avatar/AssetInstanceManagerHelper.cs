using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PeldaRia.Utils;
using Sydenor.Backend.Avatar;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Sydenor.Backend.AR.Avatar
{
    /// <summary>
    /// Downloads avatar part bundles and loads their assets, with at most a given number of
    /// bundle loads running at once.
    /// </summary>
    public class AssetInstanceManagerHelper
    {
        private readonly IAvatarAssetManager avatarAssetManager;
        private readonly SemaphoreSlim loadSlots;

        public AssetInstanceManagerHelper(IAvatarAssetManager avatarAssetManager, int maxParallelLoads)
        {
            this.avatarAssetManager = avatarAssetManager;
            loadSlots = new SemaphoreSlim(maxParallelLoads, maxParallelLoads);
        }

        /// <summary>
        /// Loads a part's bundle and returns its prefab with the bundle, which stays loaded for
        /// the caller to unload.
        /// </summary>
        public async Task<(GameObject, AssetBundle)> RequestPrefabBundleLoad(string assetId, CancellationToken ct)
        {
            (Object[] assets, AssetBundle bundle) = await RequestDependencyBundleLoad(assetId, ct);
            return (assets.OfType<GameObject>().FirstOrDefault(), bundle);
        }

        /// <summary>
        /// Loads a bundle and returns all its assets with the bundle, which stays loaded for the
        /// caller to unload. A cancelled request throws OperationCanceledException and leaves
        /// nothing loaded.
        /// </summary>
        public async Task<(Object[], AssetBundle)> RequestDependencyBundleLoad(string assetId, CancellationToken ct)
        {
            await loadSlots.WaitAsync(ct);
            try
            {
                string path = await avatarAssetManager.GetAssetBundleAsync(assetId, ct);
                ct.ThrowIfCancellationRequested();
                AssetBundle bundle = await AssetBundleUtils.LoadAssetBundleAsync(path);
                if (bundle == null)
                {
                    throw new Exception($"Loading asset bundle {assetId} failed.");
                }
                if (ct.IsCancellationRequested)
                {
                    bundle.Unload(true);
                    ct.ThrowIfCancellationRequested();
                }
                Object[] assets = await AssetBundleUtils.LoadAllAssetsAsync(bundle);
                return (assets ?? new Object[0], bundle);
            }
            finally
            {
                loadSlots.Release();
            }
        }
    }
}
