// Stand-in for TextMesh Pro font assets and settings (TMPro): a font asset, the global fallback list and shader property ids.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    /// <summary>A font for TextMesh Pro texts, loaded from resources.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
    }

    /// <summary>Project-wide TextMesh Pro settings.</summary>
    public static class TMP_Settings
    {
        /// <summary>Fonts searched, in order, for characters that a text's font lacks.</summary>
        public static List<TMP_FontAsset> fallbackFontAssets { get; } = new List<TMP_FontAsset>();
    }

    /// <summary>Ids of the TextMesh Pro shader properties.</summary>
    public static class ShaderUtilities
    {
        public static int ID_FaceDilate { get; } = Shader.PropertyToID("_FaceDilate");
    }
}
