// Stand-in for the Unity engine: Resources (assets read from the program's resource folder) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Loads assets by path (without extension) from the resource folder given to EngineHost.Configure, as Unity
    /// loads from the Resources folders. A text or bytes file is a TextAsset (null when absent); a PNG or JPEG file
    /// gives a Texture2D or Sprite of the image's size. Art that is not in the folder (sprites, textures, materials,
    /// shaders, prefabs, fonts, sounds) is a blank placeholder of the requested type. A path gives the same object each time.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>The resource folder (set by EngineHost.Configure).</summary>
        internal static string Folder { get; set; }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        /// <summary>Loads an asset of unknown type: a TextAsset for a text file, else a placeholder prefab (a GameObject).</summary>
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        /// <summary>A null path names no asset: null.</summary>
        private static Object Load(string path, Type type)
        {
            if (path == null)
            {
                return null;
            }
            var key = type.FullName + "|" + path;
            lock (loaded)
            {
                if (loaded.TryGetValue(key, out var cached) && cached)
                {
                    return cached;
                }
                var asset = Create(path, type);
                if (asset != null)
                {
                    loaded[key] = asset;
                }
                return asset;
            }
        }

        private static Object Create(string path, Type type)
        {
            var file = FindFile(path);
            var assetName = Path.GetFileName(path);
            if (file != null && IsImage(file) && (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite)))
            {
                var texture = new Texture2D(1, 1) { name = assetName };
                texture.LoadImage(File.ReadAllBytes(file));
                return type == typeof(Sprite) ? MakeSprite(texture) : texture;
            }
            if (type == typeof(TextAsset) || (type == typeof(Object) && file != null && !IsImage(file)))
            {
                return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = assetName };
            }
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                return new Texture2D(1, 1) { name = assetName };
            }
            if (type == typeof(Sprite))
            {
                return MakeSprite(new Texture2D(1, 1) { name = assetName });
            }
            if (type == typeof(Material))
            {
                return new Material(Shader.Find(path)) { name = assetName };
            }
            if (type == typeof(Shader))
            {
                return Shader.Find(path);
            }
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                var prefab = GameObject.CreateAsset(assetName);
                // A model's prefab carries its mesh and renderer, as an imported model does.
                if (path.StartsWith("Models/", StringComparison.Ordinal))
                {
                    prefab.AddComponent<MeshFilter>();
                    prefab.AddComponent<MeshRenderer>();
                }
                // A rider's skeleton prefab also carries its animator and the program's skeleton script (found by
                // name, as Unity finds a prefab's scripts), with its two wheel bones set in the script's fields.
                if (path.StartsWith("Models/Biker/", StringComparison.Ordinal) && assetName.Contains("Skeleton"))
                {
                    prefab.AddComponent<Animator>();
                    var skeleton = prefab.AddComponent(Type.GetType("PeldaRia.AR.CharacterMainSkeleton, Program", true));
                    foreach (var bone in new[] { "FrontWheelBone", "RearWheelBone" })
                    {
                        skeleton.GetType().GetField(bone).SetValue(skeleton, AddChild(prefab, bone).transform);
                    }
                }
                // An animated object's canvas prefab carries its canvas, with a child camera that renders it.
                if (path.StartsWith("AnimatedObjects/", StringComparison.Ordinal) && assetName.EndsWith("Canvas", StringComparison.Ordinal))
                {
                    prefab.AddComponent<Canvas>();
                    AddChild(prefab, "Camera").AddComponent<Camera>();
                }
                // The level-up model's prefab carries the program's animated-model script, with no animations.
                if (path == "AnimatedObjects/LevelUp/LevelUp")
                {
                    prefab.AddComponent(Type.GetType("Sydenor.UI.Career.AnimatedModelComponent, Program", true));
                }
                // The support desk's prefab carries the Zendesk SDK's components.
                if (path == "Zendesk/Zendesk")
                {
                    prefab.AddComponent<Zendesk.UI.ZendeskUI>();
                    prefab.AddComponent<Zendesk.UI.ZendeskMain>();
                }
                return prefab;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return GameObject.CreateAsset(assetName).AddComponent(type);
            }
            if (type.IsAbstract)
            {
                return null;
            }
            var placeholder = (Object)Activator.CreateInstance(type, true);
            placeholder.name = assetName;
            return placeholder;
        }

        /// <summary>A child of <paramref name="prefab"/> named <paramref name="name"/>, part of the same asset.</summary>
        private static GameObject AddChild(GameObject prefab, string name)
        {
            var child = GameObject.CreateAsset(name);
            child.transform.SetParent(prefab.transform, false);
            return child;
        }

        private static Sprite MakeSprite(Texture2D texture)
        {
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
        }

        private static bool IsImage(string file)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            return ext == ".png" || ext == ".jpg" || ext == ".jpeg";
        }

        /// <summary>The file at <paramref name="path"/> with any extension, or null.</summary>
        private static string FindFile(string path)
        {
            if (string.IsNullOrEmpty(Folder))
            {
                return null;
            }
            var full = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
            var dir = Path.GetDirectoryName(full);
            var fileName = Path.GetFileName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            foreach (var candidate in Directory.GetFiles(dir, fileName + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(candidate) == fileName && Path.GetExtension(candidate) != ".meta")
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>Forgets loaded assets that are destroyed; done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            lock (loaded)
            {
                foreach (var key in new List<string>(loaded.Keys))
                {
                    if (!loaded[key])
                    {
                        loaded.Remove(key);
                    }
                }
            }
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }

    /// <summary>A text or binary file asset.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        /// <summary>The file as UTF-8 text (a byte order mark is dropped).</summary>
        public string text
        {
            get
            {
                var offset = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, offset, data.Length - offset);
            }
        }

        public byte[] bytes => data;

        public override string ToString() => text;
    }
}
