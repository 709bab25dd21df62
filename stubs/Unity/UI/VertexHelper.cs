// Stand-in for UnityEngine.UI.VertexHelper (Unity UI): the vertices and triangles of a UI mesh.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>Collects the vertices (position, colour, uv) and triangle indices of a UI mesh.</summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<Vector3> positions = new List<Vector3>();
        private readonly List<Color32> colors = new List<Color32>();
        private readonly List<Vector4> uv0 = new List<Vector4>();
        private readonly List<int> indices = new List<int>();

        public void Clear()
        {
            positions.Clear();
            colors.Clear();
            uv0.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv)
        {
            positions.Add(position);
            colors.Add(color);
            uv0.Add(uv);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
