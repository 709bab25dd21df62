/*
 * Holds the serializable form of an AR object's placement, which ARObject.ToObjectData fills, plus
 * a check that flags chunk-segment objects by their custom url.
 */
using PeldaRia.Maths;
using System;
using System.Runtime.Serialization;

namespace PeldaRia.AR
{
    /// <summary>
    /// Serializable data of AR Object.
    /// </summary>
    [Serializable]
    public class ARObjectData
    {
        /// <summary>
        /// OptionalField lets data saved without a hash still deserialize, leaving Hash null.
        /// </summary>
        [OptionalField]
        public string Hash;
        public int ObjectTypeId;
        public float Distance;
        public VectorData PositionOffset;
        public VectorData RotationOffset;
        public VectorData Scale;
        public float ManualVisibility;
        /// <summary>
        /// ToObjectData sorts this by frame, or leaves it null when there are no time transforms.
        /// </summary>
        public ARObjectTimeTransformData[] TimeData;
        public string CustomUrl;
        public string ArName;
    }

    /// <summary>
    /// <see cref="ARObjectData"/> helper extension.
    /// </summary>
    public static class ARObjectDataExtension
    {
        public static bool IsChunkSegment(this ARObjectData thiz)
        {
            // A null url gives false instead of throwing, and the substring match is
            // case-sensitive.
            return thiz.CustomUrl != null && thiz.CustomUrl.Contains("chunk_segment");
        }
    }
}
