/*
 * Loads a Unity asset bundle from a file, and then all of its assets, awaiting each Unity
 * AsyncOperation through a task that its completed event finishes.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace PeldaRia.Utils
{
    public static class AssetBundleUtils
    {
        public static async Task<AssetBundle> LoadAssetBundleAsync(string filePath)
        {
            var request = AssetBundle.LoadFromFileAsync(filePath);
            await ToTask(request);
            return request.assetBundle;
        }

        /// <summary>
        /// Object here is UnityEngine.Object, because the file imports no System namespace.
        /// </summary>
        public static async Task<Object[]> LoadAllAssetsAsync(AssetBundle bundle)
        {
            var request = bundle.LoadAllAssetsAsync();
            await ToTask(request);
            return request.allAssets;
        }

        private static Task ToTask(AsyncOperation operation)
        {
            var tcs = new TaskCompletionSource<bool>();
            operation.completed += _ => tcs.SetResult(true);
            return tcs.Task;
        }
    }
}
