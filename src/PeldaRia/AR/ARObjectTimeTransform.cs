/*
 * Pairs a runtime keyframe of an AR object's position offset, rotation offset and scale at a frame
 * and distance with a serializable form that stores those vectors as VectorData.
 */
using PeldaRia.Maths;
using UnityEngine;

namespace PeldaRia.AR
{
    public class ARObjectTimeTransform
    {
        public int Frame;
        public float Distance;
        public Vector3 PositionOffset;
        public Vector3 RotationOffset;
        public Vector3 Scale;
    }

    [System.Serializable]
    public class ARObjectTimeTransformData
    {
        public int Frame;
        public float Distance;
        public VectorData PositionOffset;
        public VectorData RotationOffset;
        public VectorData Scale;
    }
}
