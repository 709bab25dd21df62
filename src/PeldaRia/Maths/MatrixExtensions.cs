using UnityEngine;

namespace PeldaRia.Maths
{
    /// <summary>
    /// Parts of a transformation matrix (rotation, then translation; no shear).
    /// </summary>
    public static class MatrixExtensions
    {
        /// <summary>
        /// The rotation: the turn that points forward (z) and up (y) the way the matrix does.
        /// </summary>
        public static Quaternion ExtractRotation(this Matrix4x4 matrix)
        {
            var forward = new Vector3(matrix.m02, matrix.m12, matrix.m22);
            var up = new Vector3(matrix.m01, matrix.m11, matrix.m21);
            return Quaternion.LookRotation(forward, up);
        }

        /// <summary>
        /// The translation (the last column).
        /// </summary>
        public static Vector3 ExtractPosition(this Matrix4x4 matrix)
        {
            return new Vector3(matrix.m03, matrix.m13, matrix.m23);
        }
    }
}
