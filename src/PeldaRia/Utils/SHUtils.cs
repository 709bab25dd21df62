using UnityEngine;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Ambient light from spherical harmonics for Unity's shaders.
    /// </summary>
    public static class SHUtils
    {
        /// <summary>
        /// Writes 27 order-2 spherical harmonics coefficients (9 for red, then green, then blue)
        /// scaled by intensity into the block's unity_SH* vectors, so a renderer using the block
        /// is lit by that ambient light instead of the scene's.
        /// </summary>
        public static void SetSHCoefficientsToPropertyBlock(float[] coefficients, MaterialPropertyBlock block, float intensity)
        {
            float C(int channel, int index) => coefficients[channel * 9 + index] * intensity;

            block.SetVector("unity_SHAr", new Vector4(C(0, 3), C(0, 1), C(0, 2), C(0, 0) - C(0, 6)));
            block.SetVector("unity_SHAg", new Vector4(C(1, 3), C(1, 1), C(1, 2), C(1, 0) - C(1, 6)));
            block.SetVector("unity_SHAb", new Vector4(C(2, 3), C(2, 1), C(2, 2), C(2, 0) - C(2, 6)));
            block.SetVector("unity_SHBr", new Vector4(C(0, 4), C(0, 5), C(0, 6) * 3, C(0, 7)));
            block.SetVector("unity_SHBg", new Vector4(C(1, 4), C(1, 5), C(1, 6) * 3, C(1, 7)));
            block.SetVector("unity_SHBb", new Vector4(C(2, 4), C(2, 5), C(2, 6) * 3, C(2, 7)));
            block.SetVector("unity_SHC", new Vector4(C(0, 8), C(1, 8), C(2, 8), 1));
        }
    }
}
