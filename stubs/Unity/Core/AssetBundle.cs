// Stand-in for the Unity engine: AssetBundle, Unity's packed asset files.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A file of packed assets. Bundles are built by the Unity editor in its own format, which this stand-in can't
    /// read, so loading answers as Unity does for a missing or invalid file: null (with an error logged).
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private AssetBundle()
        {
        }

        public static AssetBundle LoadFromFile(string path)
        {
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest(LoadFromFile(path));
            request.Complete();
            return request;
        }

        /// <summary>No bundle is ever loaded: empty.</summary>
        public static AssetBundle[] GetAllLoadedAssetBundles() => new AssetBundle[0];

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
        }

        public T LoadAsset<T>(string name) where T : Object => null;

        public Object[] LoadAllAssets() => new Object[0];

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            var request = new AssetBundleRequest(LoadAllAssets());
            request.Complete();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            isDestroyed = true;
        }
    }

    /// <summary>The loading of a bundle.</summary>
    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            assetBundle = bundle;
        }

        public AssetBundle assetBundle { get; }
    }

    /// <summary>The loading of assets from a bundle.</summary>
    public sealed class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object[] assets)
        {
            allAssets = assets;
        }

        public Object[] allAssets { get; }

        public Object asset => allAssets.Length > 0 ? allAssets[0] : null;
    }

    /// <summary>The list of bundles and their dependencies.</summary>
    public sealed class AssetBundleManifest : Object
    {
        public string[] GetAllDependencies(string assetBundleName) => Array.Empty<string>();
    }
}
