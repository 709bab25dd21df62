// Stand-in for the Unity engine: meshes, renderers and cameras, as holders of what callers set (nothing is drawn).

namespace UnityEngine
{
    /// <summary>Mesh data: vertices, triangles, uvs, colours, normals.</summary>
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];

        public int[] triangles { get; set; } = new int[0];

        public Bounds bounds { get; set; }

        public UnityEngine.Rendering.IndexFormat indexFormat { get; set; }

        /// <summary>Sets the index list (kept as triangles).</summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            triangles = (int[])indices.Clone();
        }

        /// <summary>Sets bounds to enclose the vertices.</summary>
        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }
    }

    /// <summary>How mesh indices are joined.</summary>
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    /// <summary>Holds the mesh of a GameObject.</summary>
    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }

        public Mesh sharedMesh
        {
            get => mesh;
            set => mesh = value;
        }
    }

    /// <summary>Base of the components that would draw an object: its materials.</summary>
    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        /// <summary>Copies the renderer's property overrides into <paramref name="properties"/>.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(propertyBlock);
        }

        /// <summary>Sets the renderer's property overrides to those of <paramref name="properties"/>.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock.CopyFrom(properties);
        }

        public Material material { get; set; }
    }

    /// <summary>Draws the mesh of its MeshFilter (nothing is drawn here).</summary>
    public sealed class MeshRenderer : Renderer
    {
    }

    /// <summary>Draws a mesh bent by a skeleton: keeps the bones and root bone it is bound to.</summary>
    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];

        public Transform rootBone { get; set; }
    }

    /// <summary>One level of detail: the renderers drawn at that level.</summary>
    public struct LOD
    {
        public Renderer[] renderers;
    }

    /// <summary>Groups an object's levels of detail; keeps the levels set on it.</summary>
    public sealed class LODGroup : Component
    {
        private LOD[] lods = new LOD[0];

        /// <summary>A copy of the levels, so that a caller changes them through SetLODs.</summary>
        public LOD[] GetLODs() => (LOD[])lods.Clone();

        public void SetLODs(LOD[] value)
        {
            lods = (LOD[])value.Clone();
        }

        /// <summary>Would fit the group's bounds to its renderers; there are no bounds to draw by here.</summary>
        public void RecalculateBounds()
        {
        }
    }

    /// <summary>Low-level drawing commands; nothing is drawn.</summary>
    public static class GL
    {
        /// <summary>Would fill the camera's view with its skybox.</summary>
        public static void ClearWithSkybox(bool clearDepth, Camera camera)
        {
        }
    }
}
