using System;
using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// A route video's camera track, read by video frame. Values between frames are blended from
    /// the two frames around them; frames before the first or past the last read the end frame.
    /// Distances come from the saved data, or else from the length of the camera's path.
    /// </summary>
    public class ARRoute
    {
        /// <summary>Frames either side that the filtered camera position averages.</summary>
        private const int FilterHalfWindow = 5;

        /// <summary>Frames either side over which orientation and curvature are taken.</summary>
        private const int DirectionHalfWindow = 3;

        private const float DefaultFieldOfView = 60f;

        private static readonly Quaternion DefaultLightDirection = Quaternion.Euler(50f, -30f, 0f);

        private readonly ARRouteData data;
        private readonly double[] distances;
        private readonly int[] segmentStarts;

        public ARRoute(ARRouteData data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
            var count = data.CameraPositions?.Length ?? 0;
            CameraPositions = new Vector3[count];
            CameraRotations = new Quaternion[count];
            for (int i = 0; i < count; i++)
            {
                CameraPositions[i] = data.CameraPositions[i].ToUnityVector();
                CameraRotations[i] = data.CameraRotations != null && i < data.CameraRotations.Length
                    ? Quaternion.Euler(data.CameraRotations[i].ToUnityVector())
                    : Quaternion.identity;
            }

            if (data.CameraRotationsRear != null)
            {
                CameraRotationsRear = new Quaternion[data.CameraRotationsRear.Length];
                for (int i = 0; i < CameraRotationsRear.Length; i++)
                {
                    CameraRotationsRear[i] = Quaternion.Euler(data.CameraRotationsRear[i].ToUnityVector());
                }
            }

            distances = new double[count];
            for (int i = 0; i < count; i++)
            {
                if (data.Distances != null && data.Distances.Length == count)
                {
                    distances[i] = data.Distances[i];
                }
                else
                {
                    distances[i] = i == 0 ? 0 : distances[i - 1] + (CameraPositions[i] - CameraPositions[i - 1]).magnitude;
                }
            }

            segmentStarts = data.SlamSegmentStarts != null && data.SlamSegmentStarts.Length > 0
                ? data.SlamSegmentStarts
                : new[] { 0 };

            VideoFrameOffset = data.VideoFrameOffset;
        }

        public Vector3[] CameraPositions { get; }

        public Quaternion[] CameraRotations { get; }

        /// <summary>Null for a front-only video.</summary>
        public Quaternion[] CameraRotationsRear { get; }

        public float[][] SphericalHarmonics => data.SphericalHarmonics;

        /// <summary>How high above the road the camera was, metres.</summary>
        public float CameraHeight => data.CameraHeight;

        public float RiderScale => data.RiderScale;

        /// <summary>Extra width added on both sides of the road strip, metres.</summary>
        public float RouteMargin => data.RouteMargin;

        /// <summary>Riders keep to the left of the road (left-hand traffic).</summary>
        public bool LeftHanded => data.LeftHanded;

        /// <summary>Video frames before the track's first frame.</summary>
        public int VideoFrameOffset { get; set; }

        public Vector3 GetCameraPositionAt(int frame)
        {
            return CameraPositions[ClampFrame(frame)];
        }

        public Vector3 GetCameraPosition(float frame)
        {
            Split(frame, CameraPositions.Length, out var i0, out var i1, out var t);
            return Vector3.LerpUnclamped(CameraPositions[i0], CameraPositions[i1], t);
        }

        /// <summary>
        /// The camera position averaged over a few frames either side, which smooths out the
        /// tracking's jitter.
        /// </summary>
        public Vector3 GetFilteredCameraPosition(float frame)
        {
            var sum = Vector3.zero;
            var n = 0;
            for (int k = -FilterHalfWindow; k <= FilterHalfWindow; k++)
            {
                sum += GetCameraPosition(frame + k);
                n++;
            }

            return sum / n;
        }

        public Quaternion GetCameraRotation(float frame)
        {
            Split(frame, CameraPositions.Length, out var i0, out var i1, out var t);
            return Quaternion.Slerp(CameraRotations[i0], CameraRotations[i1], t);
        }

        /// <summary>
        /// The rear camera's rotation; the front one's for a front-only video.
        /// </summary>
        public Quaternion GetCameraRotationRear(float frame)
        {
            if (CameraRotationsRear == null || CameraRotationsRear.Length == 0)
            {
                return GetCameraRotation(frame);
            }

            Split(frame, CameraRotationsRear.Length, out var i0, out var i1, out var t);
            return Quaternion.Slerp(CameraRotationsRear[i0], CameraRotationsRear[i1], t);
        }

        /// <summary>
        /// The direction the road runs at the frame (from the camera's path, level with the
        /// world's up), falling back to the camera's rotation where the camera stood still.
        /// </summary>
        public Quaternion GetTrajectoryOrientationAt(int frame)
        {
            frame = ClampFrame(frame);
            var forward = GetCameraPositionAt(frame + DirectionHalfWindow) - GetCameraPositionAt(frame - DirectionHalfWindow);
            forward.y = 0;
            if (forward.sqrMagnitude < 1e-8f)
            {
                return CameraRotations.Length == 0 ? Quaternion.identity : CameraRotations[frame];
            }

            return Quaternion.LookRotation(forward.normalized, Vector3.up);
        }

        public Quaternion GetTrajectoryOrientation(float frame)
        {
            Split(frame, CameraPositions.Length, out var i0, out var i1, out var t);
            return Quaternion.Slerp(GetTrajectoryOrientationAt(i0), GetTrajectoryOrientationAt(i1), t);
        }

        /// <summary>
        /// How sharply the road bends at the frame, 1/metres (one over the bend's radius):
        /// positive for a bend to the right, negative to the left, 0 on a straight.
        /// </summary>
        public float GetTrajectoryCurvature(float frame)
        {
            var before = GetTrajectoryOrientation(frame - DirectionHalfWindow) * Vector3.forward;
            var after = GetTrajectoryOrientation(frame + DirectionHalfWindow) * Vector3.forward;
            var length = GetDistanceForFrame(frame + DirectionHalfWindow) - GetDistanceForFrame(frame - DirectionHalfWindow);
            if (length <= 0)
            {
                return 0f;
            }

            // Heading change around the up axis, turning right counted positive.
            var angle = Math.Atan2(before.z * after.x - before.x * after.z, before.x * after.x + before.z * after.z);
            return (float)(angle / length);
        }

        public float GetLeftSideOffset(float frame)
        {
            return Sample(data.LeftSideOffsets, frame, 0f);
        }

        public float GetRightSideOffset(float frame)
        {
            return Sample(data.RightSideOffsets, frame, 0f);
        }

        /// <summary>
        /// How many frames ahead can be seen from the frame; 0 where the data does not say.
        /// </summary>
        public float GetVisibility(float frame)
        {
            return Sample(data.Visibility, frame, 0f);
        }

        public double GetDistanceForFrame(float frame)
        {
            if (distances.Length == 0)
            {
                return 0;
            }

            Split(frame, CameraPositions.Length, out var i0, out var i1, out var t);
            return distances[i0] + (distances[i1] - distances[i0]) * t;
        }

        /// <summary>
        /// The (fractional) frame at a distance along the route, clamped to the track.
        /// </summary>
        public double GetFrameAtDistance(double distance)
        {
            if (distances.Length < 2 || distance <= distances[0])
            {
                return 0;
            }

            var last = distances.Length - 1;
            if (distance >= distances[last])
            {
                return last;
            }

            int lo = 0, hi = last;
            while (hi - lo > 1)
            {
                var mid = (lo + hi) / 2;
                if (distances[mid] <= distance)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }

            var span = distances[hi] - distances[lo];
            return span <= 0 ? lo : lo + (distance - distances[lo]) / span;
        }

        /// <summary>
        /// First and last frame of a tracked segment.
        /// </summary>
        public void GetSlamSegmentRange(int segment, out int startFrame, out int endFrame)
        {
            segment = Mathf.Clamp(segment, 0, segmentStarts.Length - 1);
            startFrame = segmentStarts[segment];
            endFrame = segment + 1 < segmentStarts.Length ? segmentStarts[segment + 1] - 1 : CameraPositions.Length - 1;
        }

        /// <summary>
        /// The first and last segment that the frames within sight of the frame (its visibility,
        /// or defaultVisibility where that is 0, either way) fall into.
        /// </summary>
        public void GetVisibleSlamSegments(int frame, out int minSegment, out int maxSegment, float defaultVisibility)
        {
            var visibility = GetVisibility(frame);
            if (visibility <= 0)
            {
                visibility = defaultVisibility;
            }

            minSegment = SegmentOf(ClampFrame((int)(frame - visibility)));
            maxSegment = SegmentOf(ClampFrame((int)Math.Ceiling(frame + visibility)));
        }

        /// <summary>
        /// Gives the camera the video camera's field of view at the frame; flipHorizontally
        /// mirrors the picture left to right.
        /// </summary>
        public void SetCameraProjection(float frame, Camera camera, bool flipHorizontally)
        {
            camera.ResetProjectionMatrix();
            camera.fieldOfView = Sample(data.FieldOfView, frame, DefaultFieldOfView);
            if (flipHorizontally)
            {
                camera.projectionMatrix = camera.projectionMatrix * Matrix4x4.Scale(new Vector3(-1f, 1f, 1f));
            }
        }

        /// <summary>
        /// The sun's direction at the frame; a default afternoon sun where the data has none.
        /// </summary>
        public Quaternion GetLightDirection(float frame)
        {
            var directions = data.LightDirections;
            if (directions == null || directions.Length == 0)
            {
                return DefaultLightDirection;
            }

            var i = Mathf.Clamp((int)Math.Round(frame), 0, directions.Length - 1);
            return Quaternion.Euler(directions[i].ToUnityVector());
        }

        /// <summary>
        /// How dark shadows are at the frame, 0 to 1; full where the data has none.
        /// </summary>
        public float GetShadowIntensity(float frame)
        {
            return Sample(data.ShadowIntensities, frame, 1f);
        }

        private int SegmentOf(int frame)
        {
            var segment = 0;
            while (segment + 1 < segmentStarts.Length && segmentStarts[segment + 1] <= frame)
            {
                segment++;
            }

            return segment;
        }

        private int ClampFrame(int frame)
        {
            return Mathf.Clamp(frame, 0, Math.Max(0, CameraPositions.Length - 1));
        }

        /// <summary>
        /// Of count frames, the two around a fractional frame (clamped to them) and the blend
        /// between them.
        /// </summary>
        private static void Split(float frame, int count, out int i0, out int i1, out float t)
        {
            var last = Math.Max(0, count - 1);
            var f = Mathf.Clamp(frame, 0, last);
            i0 = (int)f;
            i1 = Math.Min(i0 + 1, last);
            t = f - i0;
        }

        private static float Sample(float[] values, float frame, float fallback)
        {
            if (values == null || values.Length == 0)
            {
                return fallback;
            }

            Split(frame, values.Length, out var i0, out var i1, out var t);
            return values[i0] + (values[i1] - values[i0]) * t;
        }
    }
}
