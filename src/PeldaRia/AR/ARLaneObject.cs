/*
 * Places an AR object at the camera pose of its frame, shifted sideways by a lane offset that
 * ARLaneObjectsController recomputes each frame. Its visibility is also scaled by a per-object
 * lane factor.
 */
using PeldaRia.Maths;
using UnityEngine;

namespace PeldaRia.AR
{
    public class ARLaneObject : ARObject
    {
        public int StartPosition { get; set; }
        public bool IsAtFinish { get; set; }
        public float RouteDistance { get; set; }
        public float Lane { get; set; }
        public float BaseOffset { get; set; }
        public float DeltaLane { get; set; }
        public float LaneWidth{ get; set; }
        public float LaneVisibility = 1.0f;
        public float Speed { get; set; }
        public float Curvature { get; set; }
        public Vector3 Lean;
        public float LaneChangingDirection { get; set; }
        public float LaneCamera { get; set; }
        public float DistanceSort { get; set; }
        public float FrameIndexDistanceCorrection { get; set; }

        /// <summary>
        /// Setting LaneWidth to 0 makes the controller's next pass take the computed lane directly
        /// instead of rate-limiting the change. RouteDistance, Speed, BaseOffset and LaneVisibility
        /// are kept.
        /// </summary>
        public void ResetCollisionDetectionParameters()
        {
            StartPosition = 0;
            Lane = 0f;
            DeltaLane = 0f;
            LaneWidth = 0f;
            LaneCamera = 0;
            DistanceSort = 0;
            Curvature = 0;
            LaneChangingDirection = 0;
        }

        public override void UpdateTransform()
        {
            // Both poses are sampled FrameIndexDistanceCorrection frames before the object's own
            // frame, so that correction moves the object along the recorded camera path.
            var cameraRotation = GetCameraRotation(frame - FrameIndexDistanceCorrection);
            var cameraPosition = GetFilteredCameraPosition(frame - FrameIndexDistanceCorrection);

            float handedness = route.LeftHanded ? -1 : 1;
            // The sign is flipped for left-handed routes. For example, with LaneWidth 0.7, Lane 2,
            // LaneCamera 0 and BaseOffset 1.5, the factor is 1.4 − 1.5 = −0.1, which puts the
            // object 0.1 units to the right on a right-handed route.
            var laneOffset = Vector3.left * handedness * (LaneWidth * (Lane + LaneCamera) - BaseOffset);
            
            transform.position = cameraPosition + cameraRotation * (laneOffset + PositionOffset);
            // The rotations are applied in order: first the camera rotation, then the object's
            // RotationOffset, and last the Lean angles.
            transform.rotation = cameraRotation * Quaternion.Euler(RotationOffset) *
                                 Quaternion.Euler(Lean);
            transform.localScale = Scale;
        }

        protected override float GetVisibilityParameter(float objectFrame, float videoFrame, float visibilityRear, float visibilityFront, float deltaVisibility)
        {
            // Clamping LaneVisibility to 0..1 means it can only fade the base visibility, never
            // increase it.
            return base.GetVisibilityParameter(objectFrame, videoFrame, visibilityRear, visibilityFront, deltaVisibility) * Mathf.Clamp01(LaneVisibility);
        }
    }
}
