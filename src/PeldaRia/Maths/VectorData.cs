using System;
using UnityEngine;

namespace PeldaRia.Maths
{
    /// <summary>
    /// A three-component vector in a plain serializable form (x, y, z), for saved data.
    /// </summary>
    [Serializable]
    public class VectorData
    {
        public float x;
        public float y;
        public float z;

        public VectorData()
        {
        }

        public VectorData(Vector3 vector)
        {
            x = vector.x;
            y = vector.y;
            z = vector.z;
        }

        public Vector3 ToUnityVector()
        {
            return new Vector3(x, y, z);
        }
    }
}
