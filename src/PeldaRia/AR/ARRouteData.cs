using System;
using PeldaRia.Maths;

namespace PeldaRia.AR
{
    /// <summary>
    /// Saved AR track of a route video, one entry a video frame: where the camera was and how it
    /// was turned (Euler angles in degrees), how far along the route it was, and what the scene
    /// looked like there. Arrays other than CameraPositions and CameraRotations may be missing
    /// (null) or shorter; <see cref="ARRoute"/> then falls back as it documents.
    /// </summary>
    [Serializable]
    public class ARRouteData
    {
        public VectorData[] CameraPositions;
        public VectorData[] CameraRotations;
        /// <summary>Rotations of the rear camera of a 360° video; null for a front-only video.</summary>
        public VectorData[] CameraRotationsRear;
        /// <summary>Distance along the route in metres.</summary>
        public float[] Distances;
        /// <summary>Road width left and right of the camera, metres.</summary>
        public float[] LeftSideOffsets;
        public float[] RightSideOffsets;
        /// <summary>How many frames ahead can be seen; 0 where not known.</summary>
        public float[] Visibility;
        /// <summary>Vertical field of view of the camera, degrees.</summary>
        public float[] FieldOfView;
        /// <summary>Direction of the sun light as Euler angles, degrees.</summary>
        public VectorData[] LightDirections;
        public float[] ShadowIntensities;
        /// <summary>Ambient light as 27 spherical harmonics coefficients (9 for each of red, green, blue).</summary>
        public float[][] SphericalHarmonics;
        /// <summary>First frame of each tracked (SLAM) segment, rising; the first is 0.</summary>
        public int[] SlamSegmentStarts;
        public float CameraHeight;
        public float RiderScale;
        public float RouteMargin;
        public bool LeftHanded;
        public int VideoFrameOffset;
    }
}
