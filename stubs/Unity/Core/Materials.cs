// Stand-in for the Unity engine: Shader and Material, holders of named properties (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader, known only by name here.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>The shader of that name (one object per name).</summary>
        public static Shader Find(string name)
        {
            lock (shaders)
            {
                if (!shaders.TryGetValue(name, out var shader))
                {
                    shader = new Shader { name = name };
                    shaders[name] = shader;
                }
                return shader;
            }
        }

        /// <summary>A number for a property name, the same for the same name.</summary>
        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out var id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds[name] = id;
                }
                return id;
            }
        }
    }

    /// <summary>A shader with property values (colours, floats, vectors, textures, keywords) that callers set and read back.</summary>
    public class Material : Object
    {
        private readonly Dictionary<int, object> properties = new Dictionary<int, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        /// <summary>A copy of <paramref name="source"/> with its shader, properties and keywords.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var pair in source.properties)
            {
                properties[pair.Key] = pair.Value;
            }
            keywords.UnionWith(source.keywords);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public void SetColor(string propertyName, Color value) => properties[Shader.PropertyToID(propertyName)] = value;
        public void SetColor(int nameID, Color value) => properties[nameID] = value;
        public Color GetColor(string propertyName) => GetColor(Shader.PropertyToID(propertyName));
        public Color GetColor(int nameID) => properties.TryGetValue(nameID, out var v) && v is Color c ? c : Color.white;

        public void SetFloat(string propertyName, float value) => properties[Shader.PropertyToID(propertyName)] = value;
        public void SetFloat(int nameID, float value) => properties[nameID] = value;
        public float GetFloat(string propertyName) => GetFloat(Shader.PropertyToID(propertyName));
        public float GetFloat(int nameID) => properties.TryGetValue(nameID, out var v) ? Convert.ToSingle(v) : 0f;

        public void SetInt(string propertyName, int value) => properties[Shader.PropertyToID(propertyName)] = (float)value;
        public void SetInt(int nameID, int value) => properties[nameID] = (float)value;

        public void SetVector(string propertyName, Vector4 value) => properties[Shader.PropertyToID(propertyName)] = value;
        public void SetVector(int nameID, Vector4 value) => properties[nameID] = value;

        public void SetMatrix(string propertyName, Matrix4x4 value) => properties[Shader.PropertyToID(propertyName)] = value;

        public void SetTexture(string propertyName, Texture value) => properties[Shader.PropertyToID(propertyName)] = value;
        public void SetTexture(int nameID, Texture value) => properties[nameID] = value;
        public Texture GetTexture(string propertyName) => GetTexture(Shader.PropertyToID(propertyName));
        public Texture GetTexture(int nameID) => properties.TryGetValue(nameID, out var v) ? v as Texture : null;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    /// <summary>Draws and copies on the graphics card; there is none, so nothing happens.</summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
        }
    }
}
