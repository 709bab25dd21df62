/*
 * Turns serialized panorama data and its loaded texture into a runtime panorama: its frame, its
 * visibility frame counts behind and ahead, and a pose matrix built from a flat array of 16
 * values.
 */
using UnityEngine;

namespace PeldaRia.AR
{
    public class ARPanorama
    {
        public string Name { get; private set; }
        public float Frame { get; set; }
        public Matrix4x4 Matrix { get; private set; }
        
        public int VisibilityFramesRear { get; private set; }
        public int VisibilityFramesFront { get; private set; }

        public Texture2D Texture { get; private set; }

        public ARPanorama(ARPanoramaData data, Texture2D texture)
        {
            Name = data.name;
            Frame = data.frame;
            VisibilityFramesRear = data.visibilityRear;
            VisibilityFramesFront = data.visibilityFront;
            
            var matrix = Matrix4x4.identity;
            Texture = texture;

            // baking
            for (var i = 0; i < 4; ++i)
            {
                var x = data.matrix[i * 4];
                var y = data.matrix[i * 4 + 1];
                var z = data.matrix[i * 4 + 2];
                var w = data.matrix[i * 4 + 3];
                
                matrix.SetRow(i, new Vector4(x, y, z, w));
            }

            Matrix = matrix;
        }
    }

    [System.Serializable]
    public class ARPanoramaData
    {
        public string name;
        public string url;
        public float frame;
        public int visibilityRear;
        public int visibilityFront;
        public float[] matrix;
    }
}
