using System.Linq;
using PeldaRia.Maths;
using PeldaRia.UI.Controller;
using PeldaRia.Video;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace PeldaRia.AR
{
    /// <summary>
    /// Represents an AR object created in map editor.
    /// </summary>
    public class ARObject : MonoBehaviourWithLog
    {
        // ********************************    Constants    ********************************

        /// <summary>
        /// The layer for all ARObjects.
        /// </summary>
        public const int Layer = 9;

        /// <summary>
        /// The layer for test riders.
        /// </summary>
        public const int TestRidersLayer = 10;

        /// <summary>
        /// Default maximum distance for AR to appear.
        /// </summary>
        public static float MaxDistanceVisibilityModels = 80f;

        /// <summary>
        /// Duration of visibility level changing.
        /// </summary>
        public const float VisibilityHidingTime = 0.5f;

        /// <summary>
        /// Distance to camera to oclude after VisibilityHidingTime
        /// </summary>
        public const float VisibilityHidingeRange = 0.5f;

        // ********************************    Fields    ********************************

        /// <summary>
        /// Hash of the AR Object to which time transform is associated. If there is not such a AR Object in Realm then
        /// the time transform must be applied to an AR Object asset at the moment of its adding to the route. 
        /// </summary>
        public string Hash;

        /// <summary>
        /// Position offset relative to the camera.
        /// </summary>
        public Vector3 PositionOffset = Vector3.zero;

        /// <summary>
        /// Rotation offset relative to the camera, in euler angles.
        /// </summary>
        public Vector3 RotationOffset = Vector3.zero;

        /// <summary>
        /// Linear scale of the ARObject.
        /// </summary>
        public Vector3 Scale = Vector3.one;

        protected IVideoSync videoSync;
        protected ARRoute route;
        protected float frame;
        private float lastVisibilityLevel;
        private float distance;
        private int nextTimeDefIndex;
        protected bool useMultilapTransform;

        // ********************************    Properties    ********************************

        /// <summary>
        /// Provides <see cref="IVideoPlayer"/> data.
        /// </summary>
        public IVideoPlayer VideoPlayer { get; set; }
        /// <summary>
        /// The array of time definitions. Used to change position, rotation and scale of the ARObject depending on the video frame.
        /// Contains values for transformations and corresponding video frames.
        /// </summary>
        public ARObjectTimeTransform[] TimeTransforms { get; set; }
        /// <summary>
        /// The type of the ARObject. Used to spawn, save to file and n load from file ARObjects. 
        /// </summary>
        public ARObjectType ObjectType { get; set; }
        /// <summary>
        /// If specified the ARObject will be created or removed after loading the url asset bundle.
        /// </summary>
        public string CustomUrl { get; set; } 
        /// <summary>
        /// If CustomUrl is not empty the ARObject could be created in AR.
        /// </summary>
        public string ArName { get; set; } 
        /// <summary>
        /// Offset to the camera position for some objects.
        /// </summary>
        public Vector3 CameraPositionOffset { get; set; }
        /// <summary>
        /// Current frame (visual time) of ARObject.
        /// </summary>
        public float Frame => useMultilapTransform ? frame + videoSync.LastVideoFrame : frame;
        /// <summary>
        /// Current visibility level of ARObject [0..1] depending on visibility parameters of current level and its video frame.
        /// </summary>
        public float VisibilityLevel { get; protected set; }
        /// <summary>
        /// Manual visibility level of ARObject [0..1]. If it's equals of -1 - no affection.
        /// </summary>
        public float ManualVisibility { get; set; }
        /// <summary>
        /// The <see cref="ARRoute"/> the ARObject is on.
        /// </summary>
        public ARRoute Route
        {
            get => route;
            set
            {
                // Reassigning the same route skips the frame recomputation.
                if (ReferenceEquals(route, value))
                    return;
                route = value;
                SetFrame();
            }
        }
        /// <summary>
        /// The video sync provider.
        /// </summary>
        public IVideoSync VideoSync
        {
            get => videoSync;
            set
            {
                if (ReferenceEquals(videoSync, value))
                    return;
                videoSync = value;
                SetFrame();
            }
        }
        /// <summary>
        /// The pass distance of the ARObject.
        /// </summary>
        public float Distance
        {
            get => distance;
            set
            {
                // Exact float comparison; any change, even a tiny one, recomputes the frame.
                if (distance == value)
                    return;
                distance = value;
                SetFrame();
            }
        }

        // ********************************    Methods    ********************************

        protected virtual void Awake()
        {
            // The player is resolved from the Caliburn.Micro container; FrameRate is used to turn
            // the fade time from seconds into frames.
            VideoPlayer = Caliburn.Micro.IoC.Get<IVideoPlayer>();
        }

        /// <summary>
        /// Updates local position, rotation and scale of the ARObject according to its offsets and current *Route* and *frame* properties.
        /// </summary>
        public virtual void UpdateTransform()
        {
            if (Route == null)
                return;

            var cameraRotation = GetCameraRotation(frame);
            var position = GetFilteredCameraPosition(frame);

            // Inherit camera rotation, then rotate by offset.
            transform.rotation = cameraRotation * Quaternion.Euler(RotationOffset);
            // Inherit camera position and translate by rotated offset.
            transform.position = position + cameraRotation * PositionOffset;
            // Apply linear scale
            transform.localScale = Scale;
        }

        /// <summary>
        /// Updates position, rotation and scale of the ARObject according to all timeDefinitions and current VisualTime.
        /// </summary>
        public void UpdateByTimeDefinitions(float currentFrame)
        {
            if (TimeTransforms == null || TimeTransforms.Length == 0)
                return;
            // The array may have been replaced with a shorter one since the last call, so a cursor
            // past the end restarts the search from the first entry.
            if (nextTimeDefIndex > TimeTransforms.Length - 1) // TimeTransforms数组可能被更改
                this.nextTimeDefIndex = 0;
            // The cursor only walks forward; if time moved back before the previous keyframe,
            // restart so the pair found below brackets currentFrame again.
            if (nextTimeDefIndex > 0 && TimeTransforms[nextTimeDefIndex - 1].Frame > currentFrame) // 由于没有check更改后的TimeDefinitions, 可能导致插值错误
                nextTimeDefIndex = 0;
            // Stops on the first keyframe whose frame is after currentFrame, or on the last entry.
            // With frames 0, 100, 200 and currentFrame 150 the cursor ends at 2, so keyframes 1
            // and 2 are blended.
            while (nextTimeDefIndex < TimeTransforms.Length - 1 && TimeTransforms[nextTimeDefIndex].Frame <= currentFrame)
                nextTimeDefIndex++;
            // We could get the corresponding definition, so we don't need to interpolate
            if (nextTimeDefIndex == 0)
            {
                Distance = TimeTransforms[0].Distance;
                PositionOffset = TimeTransforms[0].PositionOffset;
                Scale = TimeTransforms[0].Scale;
                RotationOffset = TimeTransforms[0].RotationOffset;
                return;
            }

            // We need to interpolate position, scale and rotation of the AR object, factor in 0..1 range
            var factor = Mathf.Clamp01((currentFrame - TimeTransforms[nextTimeDefIndex - 1].Frame) / (TimeTransforms[nextTimeDefIndex].Frame - TimeTransforms[nextTimeDefIndex - 1].Frame));
            // Setting Distance recomputes frame through VideoSync, so the object's place on the
            // route moves along with the keyframes.
            Distance = Mathf.Lerp(TimeTransforms[nextTimeDefIndex - 1].Distance, TimeTransforms[nextTimeDefIndex].Distance, factor);
            PositionOffset = Vector3.Lerp(TimeTransforms[nextTimeDefIndex - 1].PositionOffset, TimeTransforms[nextTimeDefIndex].PositionOffset, factor);
            Scale = Vector3.Lerp(TimeTransforms[nextTimeDefIndex - 1].Scale, TimeTransforms[nextTimeDefIndex].Scale, factor);
            RotationOffset = Vector3.Lerp(TimeTransforms[nextTimeDefIndex - 1].RotationOffset, TimeTransforms[nextTimeDefIndex].RotationOffset, factor);
        }

        /// <summary>
        /// Updates offsets from actual position, rotation and scale of the ARObject according to current *Route* and *frame* properties.
        /// </summary>
        public void UpdateOffsets()
        {
            if (Route == null || VideoSync == null)
                return;

            // Inverting the camera rotation turns world pose back into camera-relative offsets,
            // the reverse of UpdateTransform.
            var cameraRotation = Quaternion.Inverse(GetCameraRotation(frame));
            var position = GetFilteredCameraPosition(frame);

            RotationOffset = (cameraRotation * transform.rotation).eulerAngles;
            PositionOffset = cameraRotation * (transform.position - position);
            Scale = transform.localScale;
        }

        /// <summary>
        /// Check visibility and updates all VisibilityLevels.
        /// </summary>
        public void UpdateVisibility(float videoFrame, float visibilityRear, float visibilityFront, bool multiLap)
        {
            // A positive manual value replaces both ranges, so the object shows the same distance
            // ahead and behind.
            if (ManualVisibility > 0)
            {
                visibilityFront = ManualVisibility;
                visibilityRear = ManualVisibility;
            }

            // Each call can change the level by at most deltaTime * 2, so a full fade from 0 to 1
            // takes at least half a second.
            float deltaVisibility = Time.deltaTime * 2f;
            var visibility = GetVisibilityParameter(frame, videoFrame, visibilityRear, visibilityFront, deltaVisibility);
            // On a multi-lap ride an object hidden on this lap is tested again one lap ahead, by
            // adding the last video frame to its own frame. The transform then follows the shifted
            // frame while it stays visible.
            if (multiLap && visibility <= 0f)
            {
                var objectVisibility = GetVisibilityParameter(frame + videoSync.LastVideoFrame, videoFrame, visibilityRear, visibilityFront, deltaVisibility);
                visibility = Mathf.Max(visibility, objectVisibility);
                if (visibility > 0f)
                    useMultilapTransform = true;
            }
            else
                useMultilapTransform = false;

            VisibilityLevel = visibility;
            lastVisibilityLevel = VisibilityLevel;
        }

        protected virtual void Update()
        {
            if (Route == null || VideoSync == null)
                return;
            UpdateTransform();
        }

        protected Quaternion GetCameraRotation(float frame)
        {
            // The lap offset applies when the object is being shown one lap ahead, so position and
            // rotation use the same shifted frame.
            return Route.GetTrajectoryOrientation(useMultilapTransform ? frame + videoSync.LastVideoFrame : frame);
        }

        protected Vector3 GetFilteredCameraPosition(float frame)
        {
            // CameraPositionOffset is subtracted here, so every placement and offset uses the
            // shifted camera point.
            return Route.GetFilteredCameraPosition(useMultilapTransform ? frame + videoSync.LastVideoFrame : frame) - CameraPositionOffset;
        }

        /// <summary>
        /// Get video frame corresponding to pass distance.
        /// </summary>
        private void SetFrame()
        {
            if (Route == null || VideoSync == null)
                return;

            // The frame is derived from the pass distance, so it is stale until both Route and
            // VideoSync are set. Each setter calls this method again to refresh it.
            frame = VideoSync.GetVideoFrameAtDistance(Distance);
        }

        /// <summary>
        /// Calculate visibility level [0..1] for certain frame and visibility parameters.
        /// </summary>
        protected virtual float GetVisibilityParameter(float objectFrame, float videoFrame, float visibilityRear, float visibilityFront, float deltaVisibility)
        {
            // Check object is outside rear visibility range.
            if (objectFrame < videoFrame - visibilityRear)
                return 0f;

            // Special case for infinity front visibility: object is fully visible.
            if (visibilityFront <= 0f)
                return 1f;

            // With ManualVisibility at -1 the level is only nudged toward 0 within the per-call
            // step instead of being computed from the ranges.
            if (ManualVisibility == -1f)
                return Mathf.Clamp(0, lastVisibilityLevel - deltaVisibility, lastVisibilityLevel + deltaVisibility);

            float currentVisibility;
            if (objectFrame > videoFrame)
            {
                // Ahead of the camera the object is fully visible up to VisibilityHidingTime
                // seconds of frames before the front limit, then fades linearly to 0 at the limit.
                // At 30 fps and visibilityFront 600 it fades between videoFrame + 585 and
                // videoFrame + 600.
                float fullVisibilityFrameFront = videoFrame + visibilityFront - VisibilityHidingTime * VideoPlayer.FrameRate;
                float endHidingFrame = videoFrame + visibilityFront;

                currentVisibility = 1f - Mathf.Clamp01((objectFrame - fullVisibilityFrameFront) / (endHidingFrame - fullVisibilityFrameFront));
            }
            else
            {
                // Behind the camera the level climbs from 0 at the rear limit to 1 over
                // VisibilityHidingTime seconds of frames.
                float fullVisibilityFrameRear = videoFrame - visibilityRear;
                float endHidingFrame = videoFrame - visibilityRear + VisibilityHidingTime * VideoPlayer.FrameRate;

                currentVisibility = Mathf.Clamp01((objectFrame - fullVisibilityFrameRear) / (endHidingFrame - fullVisibilityFrameRear));
            }

            // The result may differ from the last level by at most deltaVisibility, which keeps
            // the fade smooth from frame to frame.
            return Mathf.Clamp(currentVisibility, lastVisibilityLevel - deltaVisibility, lastVisibilityLevel + deltaVisibility);
        }

        public virtual ARObjectData ToObjectData()
        {
            var result = new ARObjectData
            {
                Hash = Hash,
                Distance = Distance,
                ObjectTypeId = (int) ObjectType,
                PositionOffset = new VectorData(PositionOffset),
                RotationOffset = new VectorData(RotationOffset),
                Scale = new VectorData(Scale),
                ManualVisibility = ManualVisibility,
                CustomUrl = CustomUrl,
                ArName = ArName,
            };

            // Keyframes are saved sorted by frame because interpolation walks them in ascending
            // order. A null TimeTransforms is saved as null.
            result.TimeData = TimeTransforms?.Select(x => new ARObjectTimeTransformData
            {
                Distance = x.Distance,
                Frame = x.Frame,
                PositionOffset = new VectorData(x.PositionOffset),
                RotationOffset = new VectorData(x.RotationOffset),
                Scale = new VectorData(x.Scale)
            }).OrderBy(x => x.Frame).ToArray();

            return result;
        }
    }
}
