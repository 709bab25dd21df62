using System;
using System.Collections.Generic;
using PeldaRia.Assetbundles;
using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// An avatar part's prefab data: what kind of part it is and its renderers for each level of
    /// detail (0 the most detailed), with the skeleton bones each renderer binds to given as
    /// indexes into the skeleton's bone list.
    /// </summary>
    public class CharacterPartData : MonoBehaviour
    {
        public PartType Type;
        public LodLevel[] LodLevels;

        /// <summary>
        /// The renderers of one level of detail.
        /// </summary>
        [Serializable]
        public class LodLevel
        {
            /// <summary>Every renderer of the level, as the LOD group takes them.</summary>
            public Renderer[] LodRenderers;
            public List<MeshRenderer> MeshRenderers;
            /// <summary>For each mesh renderer, the skeleton bone it is attached to.</summary>
            public List<int> MeshRenderersIndexes;
            public SkinnedMeshIndexedRenderer[] SkinnedMeshRenderers;
        }

        /// <summary>
        /// A skinned renderer with the skeleton bones of its own bones, in order, and of its root
        /// bone (negative: its first bone).
        /// </summary>
        [Serializable]
        public class SkinnedMeshIndexedRenderer
        {
            public SkinnedMeshRenderer SkinnedMeshRenderer;
            public int[] Indexes;
            public int RootIndex;
        }
    }
}
