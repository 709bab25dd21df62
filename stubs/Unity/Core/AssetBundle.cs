// Stand-in for the Unity engine: AssetBundle, Unity's packed asset files.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// A file of packed assets. Bundles are built by the Unity editor in its own format, which this stand-in can't
    /// read, so a bundle stands for its file: loading gives a bundle for a file that exists (null, with an error
    /// logged, as Unity does for a missing one) and its assets are blank placeholders of the asked type.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private static readonly List<AssetBundle> Loaded = new List<AssetBundle>();

        private readonly string path;

        private AssetBundle(string path)
        {
            this.path = path;
            name = Path.GetFileName(path);
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var bundle = new AssetBundle(path);
            lock (Loaded)
            {
                Loaded.Add(bundle);
            }
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest(LoadFromFile(path));
            request.Complete();
            return request;
        }

        /// <summary>The bundles loaded and not unloaded yet.</summary>
        public static AssetBundle[] GetAllLoadedAssetBundles()
        {
            lock (Loaded)
            {
                return Loaded.ToArray();
            }
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var bundle in GetAllLoadedAssetBundles())
            {
                bundle.Unload(unloadAllObjects);
            }
        }

        /// <summary>A blank asset of the asked type: a manifest listing no bundles, a prefab, a texture.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            if (typeof(T) == typeof(AssetBundleManifest))
            {
                return new AssetBundleManifest() as T;
            }
            return typeof(T) == typeof(Texture2D) ? new Texture2D(1, 1) as T : GameObject.CreateAsset(name) as T;
        }

        /// <summary>
        /// The bundle's one asset: a blank texture of the image's size when the file is a PNG or JPEG image (as a
        /// panorama bundle holds a texture), else a blank prefab.
        /// </summary>
        public Object[] LoadAllAssets()
        {
            var texture = new Texture2D(1, 1);
            return new[] { texture.LoadImage(File.ReadAllBytes(path)) ? texture : (Object)CreatePrefab() };
        }

        /// <summary>
        /// A blank prefab. A wheels part's prefab (its bundle is named after the part, wheels...) also carries the
        /// program's part data (found by name, as Unity finds a prefab's scripts): of type Wheels, with one level of
        /// detail whose renderer lists are empty, as its art is blank.
        /// </summary>
        private GameObject CreatePrefab()
        {
            var prefab = GameObject.CreateAsset(name);
            if (name.StartsWith("wheels", StringComparison.Ordinal))
            {
                var data = prefab.AddComponent(Type.GetType("PeldaRia.AR.CharacterPartData, Program", true));
                var type = data.GetType().GetField("Type");
                type.SetValue(data, Enum.Parse(type.FieldType, "Wheels"));
                var levels = data.GetType().GetField("LodLevels");
                var level = Activator.CreateInstance(levels.FieldType.GetElementType());
                foreach (var list in level.GetType().GetFields())
                {
                    list.SetValue(level, list.FieldType.IsArray ? Array.CreateInstance(list.FieldType.GetElementType(), 0) : Activator.CreateInstance(list.FieldType));
                }
                var oneLevel = Array.CreateInstance(level.GetType(), 1);
                oneLevel.SetValue(level, 0);
                levels.SetValue(data, oneLevel);
            }
            return prefab;
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            var request = new AssetBundleRequest(LoadAllAssets());
            request.Complete();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            lock (Loaded)
            {
                Loaded.Remove(this);
            }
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

    /// <summary>The list of bundles and their dependencies: here none.</summary>
    public sealed class AssetBundleManifest : Object
    {
        public string[] GetAllDependencies(string assetBundleName) => Array.Empty<string>();
    }
}
