/*
 * Builds a flat ribbon mesh along one SLAM segment of an AR route. It has a left and a right edge
 * vertex for each frame and two triangles between each pair of kept frames. The mesh is shared by
 * a MeshFilter and a MeshCollider on a new GameObject. CreateVertices finds the ground point under
 * the camera for a frame and pushes both edges out sideways, and CreateTrajectory skips frames
 * whose edge vertices contain NaN or infinity.
 */
using UnityEngine;

namespace PeldaRia.AR
{
    public static class ARMeshFactory
    {
        private static bool IsValidVertex(Vector3 v)
        {
            if (float.IsNaN(v.x) || float.IsInfinity(v.x)) {
                return false;
            }
            if (float.IsNaN(v.y) || float.IsInfinity(v.y)) {
                return false;
            }
            if (float.IsNaN(v.z) || float.IsInfinity(v.z)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pass 0 for lOffset or rOffset to use the route's side offset at each frame. A NaN margin
        /// means route.RouteMargin is used.
        /// </summary>
        public static GameObject CreateTrajectory(ARRoute route, int segment, float lOffset, float rOffset, float margin = Mathf.NaN)
        {
            route.GetSlamSegmentRange(segment, out int startFrame, out int endFrame);
            
            // The arrays are sized for every frame in the range. Skipped frames leave the tail
            // entries at zero, and the index array's zero entries all point at vertex 0.
            int[] indices = new int[(endFrame - startFrame) * 6];
            Vector3[] vertices = new Vector3[(endFrame - startFrame + 1) * 2];
            
            CreateVertices(startFrame, route, lOffset, rOffset, out Vector3 left, out Vector3 right, margin);
            // Moves the start forward to the first frame with valid edges. If none is found, the
            // first pair is placed at the origin.
            while (!(IsValidVertex(left) && IsValidVertex(right)) && startFrame < endFrame)
            {
                startFrame++;
                CreateVertices(startFrame, route, lOffset, rOffset, out left, out right, margin);
            }
            if (!(IsValidVertex(left) && IsValidVertex(right)))
            {
                left = right = Vector3.zero;
            }
            vertices[0] = left;
            vertices[1] = right;
            int vertexIndex = 2;
            int triangleIndex = 0;
            for (int i = startFrame + 1; i <= endFrame; i++)
            {
                CreateVertices(i, route, lOffset, rOffset, out left, out right, margin);
                if (IsValidVertex(left) && IsValidVertex(right))
                {
                    vertices[vertexIndex++] = left;
                    vertices[vertexIndex++] = right;

                    // The new pair is (vertexIndex−2, vertexIndex−1) and the previous pair is
                    // (vertexIndex−4, vertexIndex−3). They form the triangles (prevRight,
                    // prevLeft, curRight) and (prevLeft, curLeft, curRight).
                    indices[triangleIndex++] = vertexIndex - 3;
                    indices[triangleIndex++] = vertexIndex - 4;
                    indices[triangleIndex++] = vertexIndex - 1;
                    indices[triangleIndex++] = vertexIndex - 4;
                    indices[triangleIndex++] = vertexIndex - 2;
                    indices[triangleIndex++] = vertexIndex - 1;

                }
            }

            var mesh = new Mesh()
            {
                vertices = vertices, indexFormat = UnityEngine.Rendering.IndexFormat.UInt32
            }; 
            mesh.SetIndices(indices, MeshTopology.Triangles, 0);
            
            var go = new GameObject($"Segment {segment}", 
                typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            go.GetComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;
            return go;
        }

        private static void CreateVertices(int frame, ARRoute route, float lOffset, float rOffset, 
            out Vector3 left, out Vector3 right, float margin = Mathf.NaN)
        {
            var orientation = route.GetTrajectoryOrientationAt (frame);
            // Moving down by the camera height along the trajectory's up axis gives the ground
            // point under the camera.
            var center = route.GetCameraPositionAt(frame) - orientation * Vector3.up * route.CameraHeight;
            if (lOffset == 0)
            {
                lOffset = route.GetLeftSideOffset(frame);
            }

            if (float.IsNaN(margin))
            {
                lOffset += route.RouteMargin;
            }
            else
            {
                lOffset += margin;
            }
            // Edges are pushed along the trajectory's left axis by each side's offset plus the
            // margin.
            left = center + orientation * Vector3.left * lOffset;

            if (rOffset == 0)
            {
                rOffset = route.GetRightSideOffset(frame);
            }

            if (float.IsNaN(margin))
            {
                rOffset += route.RouteMargin;
            }
            else
            {
                rOffset += margin;
            }
            right = center - orientation * Vector3.left * rOffset;
            // Both edges take the center's height, so the ribbon stays level across its width.
            left.y = right.y = center.y;
        }
    }
}
