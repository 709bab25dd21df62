/*
 * Drives an augmented-reality rider avatar along a route: each frame Update estimates an effort
 * level from a rolling power window, positions the rider, and pushes cadence, slope, speed, pause,
 * warmup and effort changes to the Animator. It also updates spherical-harmonic lighting and
 * visibility opacity on the avatar's renderers. After the finish it runs a timed coast-down that
 * advances the video frame and then pushes the rider forward once the last camera position is
 * reached. FixedUpdate spins the wheels, and idle look-around triggers fire at random intervals
 * planned by PlanNextLook. Only one of animator or animatorController is ever created, so most
 * Animator calls are guarded by null checks.
 */
using UnityEngine;

using Caliburn.Micro;
using System;
using PeldaRia.AR;
using PeldaRia.AR.Objects;
using PeldaRia.Maths;
using System.Collections.Generic;
using Sydenor.Backend.Feature;


namespace PeldaRia.AR.Objects {
    public class RiderRenderer : ARLaneObject {
        /// <summary>
        /// Shader property IDs are resolved once so per-frame property-block writes avoid string
        /// lookups.
        /// </summary>
        public struct ShaderID {
            public static int mainTex = Shader.PropertyToID("_MainTex");
            public static int opacity = Shader.PropertyToID("_Opacity");
            public static int colorCustom = Shader.PropertyToID("_ColorCustom");
        }

        /// <summary>
        /// Animator parameter and state hashes, computed once and used for every SetFloat,
        /// SetTrigger and CrossFade call.
        /// </summary>
        protected struct AnimatorHash {
            public static int speed = Animator.StringToHash("speed");
            public static int win = Animator.StringToHash("win");
            public static int cadence = Animator.StringToHash("cadence");
            public static int slope = Animator.StringToHash("slope");
            public static int rideStop = Animator.StringToHash("ride_stop");
            public static int randomizer = Animator.StringToHash("randomizer");
            public static int difficultyMode = Animator.StringToHash("difficulity_mode");
            public static int padallingChanged = Animator.StringToHash("padalling_changed");
            public static int trainingPause = Animator.StringToHash("training_pause");
            public static int trainingResume = Animator.StringToHash("training_resume");
            public static int look_left = Animator.StringToHash("LookLeft");
            public static int look_right = Animator.StringToHash("LookRight");
            public static int look_down = Animator.StringToHash("LookDown");
            public static int blockIdle = Animator.StringToHash("BlockIdle");
            public static int idleAnimSpeed = Animator.StringToHash("IdleAnimationSpeed");
            public static int prestartIdle = Animator.StringToHash("InPrestartIdle");

            // Live Segment Animation Keys
            public static int LiveSegmentFinishNormal1 = Animator.StringToHash("LiveSegmentFinish_Normal_HandRelax");
            public static int LiveSegmentFinishNormal2 = Animator.StringToHash("LiveSegmentFinish_Normal_BackPocket");
            public static int LiveSegmentFinishOvercome1 = Animator.StringToHash("LiveSegmentFinish_Overcome_BothHandsAir");
            public static int LiveSegmentFinishOvercome2 = Animator.StringToHash("LiveSegmentFinish_Overcome_OneHandAir");
        }

        /// <summary>
        /// Number of one-second slots in the power ring buffer used by UpdateDiffciulityLevel.
        /// </summary>
        private const int PowerWindowSize = 10;
        private const double SpeedLimitForWheelRotation = 10.0;
        private const float Circumference = 2.1309738f;
        private const double MaxAngularSpeed = 1689.3684817282528;
        private const float AfterFinishRideInSec = 5.0f;

        public const float MaxLeanAngle = 35.0f;
        public const float MaxLeanAngleChange = 60.0f;
        public const float MaxTurnAngle = 6.0f;
        public const float MaxTurnAngleChange = 10.0f;
        public const float LeanAngleSoftStageLength = 15.0f;

        private bool lastPauseState;
        private bool lastWarmupState;
        private int lastDifficultyLevel;
        private float lookTime;
        private bool lockIdleAnimations;
        private float lastSpeed = 1f;
        private float lastVisibilitylevel = -1f;
        private float lastDiffLevelChange = float.MinValue;
        /// <summary>
        /// Ring buffer of sampled Power values; PowerWinSum is kept equal to the sum of its slots
        /// by subtracting the overwritten value before adding the new one.
        /// </summary>
        private float[] powerWindow = new float[PowerWindowSize];
        private float lastPowerPeak = float.MinValue;
        private float afterFinishTime;
        private float afterFinishFrame;
        private float finishPassSpeed;
        private float afterFinishOffsetZ;
        private float lastPowerWinWrite;
        private int lastPowerWinIndex;
        private float PowerWinSum;
        private int powerPeakSum;
        private Transform wheelFront;
        private Transform wheelRear;
        private GameObject basicShadowGameObject;
        private Renderer basicShadowRenderer;

        /// <summary>
        /// Renderers from parts added after setup, waiting for their enabled state and opacity to
        /// be applied on the next Update.
        /// </summary>
        private readonly HashSet<Renderer> riderRenderesToUpdate = new HashSet<Renderer>();

        IFeatureManager featureManager;

        RiderAnimationController animatorController;
        Animator animator;

        public bool UseNewAnimator => featureManager?.HasFlag(FeatureFlag.NewAnimator) ?? false;

        public bool Paused { get; set; } = true;

        public bool Male { get; protected set; }

        public ARAvatarSetup AvatarSetup { get; protected set; }

        public float Cadence { get; set; }

        public int DifficultyLevel { get; set; }

        public float Power { get; set; }

        public float Weight { get; set; }

        public float Slope { get; set; }

        public bool Warmup { get; set; }

        public bool WinAnimation { get; set; }


        public GameObject BasicShadowGameObject {
            get { return basicShadowGameObject; }
            set {
                basicShadowGameObject = value;
                if (basicShadowGameObject != null) {
                    basicShadowRenderer = basicShadowGameObject.GetComponent<Renderer>();
                } else {
                    basicShadowRenderer = null;
                }
            }
        }

        public void Initialize(bool male) {
            Male = male;
        }

        protected override void Awake() {
            base.Awake();

            // Chooses the animation path once: with the flag set, a RiderAnimationController is
            // added and animator stays null, so every animator-guarded call below does nothing.
            featureManager = IoC.Get<FeatureManager>();

            gameObject.layer = 9; //AR

            if(UseNewAnimator) {
                animatorController = gameObject.AddComponent<RiderAnimationController>();
            }
            else {
                animator = GetComponent<Animator>();
            }


            AvatarSetup = gameObject.AddComponent<ARAvatarSetup>();
            // Assigned before Init so that any part reported during Init already reaches
            // OnPartAdded.
            AvatarSetup.PartAddedAction = OnPartAdded;
            AvatarSetup.Init();
            AvatarSetup.GetWheels(ref wheelFront, ref wheelRear);
        }

        protected override void Update() {
            UpdateDiffciulityLevel();

            // Lowers the rider by the route's camera height; the z part of this offset is
            // overwritten further down each frame.
            PositionOffset = new Vector3(0f, -route.CameraHeight, 0f);

            base.Update();

            UpdateAmbientLighting();

            if (animator != null) {
                // Cadence is forced to zero at the finish so pedalling stops while the rider
                // coasts.
                animator.SetFloat(AnimatorHash.cadence, IsAtFinish ? 0f : Cadence);
                animator.SetFloat(AnimatorHash.slope, Slope * 100f);
                animator.SetFloat(AnimatorHash.randomizer, UnityEngine.Random.value);
            }

            // Leaving warmup blocks idle animations; entering warmup triggers the ride-stop
            // animation.
            if (lastWarmupState != Warmup) {
                lastWarmupState = Warmup;
                if (!Warmup) {
                    LockIdleAnimations = true;
                } else if (animator != null) {
                    animator.SetTrigger(AnimatorHash.rideStop);
                }
            }

            float rawSpeed = Speed;
            bool calculatedPaused = Paused;

            if (IsAtFinish) {
                // Coast-down phase lasting AfterFinishRideInSec seconds, during which the rider
                // stays fully visible and is never treated as paused.
                if (afterFinishTime < AfterFinishRideInSec) {
                    ManualVisibility = 1000f;
                    float vidSpeed = videoSync.GetVideoSpeedAtDistance(Distance - AfterFinishRideInSec);

                    // Both accumulators are zero only on the first frame after crossing the
                    // finish, so the entry speed is captured and the win trigger fires once; with
                    // no previous positive speed the coast starts from 10.
                    if (afterFinishFrame == 0f && afterFinishOffsetZ == 0f) {
                        finishPassSpeed = lastSpeed > 0f ? lastSpeed : 10f;
                        if (animator != null && WinAnimation) {
                            animator.SetTrigger(AnimatorHash.win);
                        }
                    }
                    calculatedPaused = false;
                    afterFinishTime += Time.deltaTime;
                    afterFinishTime = Math.Min(AfterFinishRideInSec, afterFinishTime);
                    // Speed falls linearly to zero over the coast; for example with
                    // finishPassSpeed 10, after 2.5 s rawSpeed is 10 * (1 - 2.5/5) = 5.
                    rawSpeed = Mathf.Lerp(finishPassSpeed, 0f, afterFinishTime / AfterFinishRideInSec);
                    // Converts speed to video frames: the ratio to the video's own speed at that
                    // distance, times elapsed time, times the frame rate.
                    afterFinishFrame += (rawSpeed / vidSpeed) * Time.deltaTime * VideoPlayer.FrameRate;

                    // Frame is capped at the last camera position, since the route has no camera
                    // data beyond it.
                    frame = Math.Min(route.CameraPositions.Length - 1, videoSync.GetVideoFrameAtDistance(Distance) + afterFinishFrame);

                    // Once the last camera position is reached the rider keeps moving by shifting
                    // its own z offset instead of the frame.
                    if (frame == route.CameraPositions.Length - 1) {
                        afterFinishOffsetZ += rawSpeed * Time.deltaTime;
                    }
                } else {
                    // rawSpeed still holds Speed here, so the ride-stop trigger is set on every
                    // frame that Speed stays positive after the coast.
                    if (animator != null && rawSpeed > 0f) {
                        animator.SetTrigger(AnimatorHash.rideStop);
                    }
                    afterFinishTime += Time.deltaTime;
                    rawSpeed = 0f;

                    // Rider is hidden once more than LeanAngleSoftStageLength seconds (15) have
                    // passed since the finish.
                    if (afterFinishTime > LeanAngleSoftStageLength) {
                        ManualVisibility = -1f;
                    } else {
                        ManualVisibility = 1000f;
                    }
                }

                PositionOffset.z = afterFinishOffsetZ;
                transform.localScale = Vector3.one * route.RiderScale;
            } else {
                // Before the finish all coast-down accumulators are reset, so crossing the finish
                // again starts a fresh coast.
                transform.localScale = Vector3.one * route.RiderScale;

                if (calculatedPaused) rawSpeed = 0f;
                ManualVisibility = 0f;
                afterFinishTime = 0f;
                afterFinishFrame = 0f;
                afterFinishOffsetZ = 0f;
                PositionOffset.z = 0f;

                if (Time.time > lookTime) {
                    PlanNextLook();
                    // Returning here skips the pause, speed, difficulty and visibility steps below
                    // for this frame.
                    if (animator != null && animator.GetBool(AnimatorHash.prestartIdle)) return;
                    int look = UnityEngine.Random.Range(0, 3);
                    if (animator != null) {
                        switch (look) {
                            case 0:
                                animator.SetTrigger(AnimatorHash.look_down);
                                break;
                            case 1:
                                animator.SetTrigger(AnimatorHash.look_left);
                                break;
                            case 2:
                                animator.SetTrigger(AnimatorHash.look_right);
                                break;
                        }
                    }
                }
            }

            // Triggers resume or pause on each change of the effective pause state; lastPauseState
            // is updated before the speed block, so the ride-stop check below sees the new state.
            if (calculatedPaused != lastPauseState) {
                if (animator != null) {
                    if (lastPauseState) {
                        animator.SetTrigger(AnimatorHash.trainingResume);
                    } else {
                        animator.SetTrigger(AnimatorHash.trainingPause);
                    }
                }
                lastPauseState = calculatedPaused;
            }

            if (lastSpeed != rawSpeed) {
                if (animator != null) {
                    animator.SetFloat(AnimatorHash.speed, rawSpeed);
                    // Ride-stop fires only on a drop to zero that is not caused by pausing.
                    if (rawSpeed == 0f && lastSpeed > 0f && !lastPauseState) {
                        animator.SetTrigger(AnimatorHash.rideStop);
                    }
                }

                if(animatorController != null) {
                    // The new animation controller only receives updates when speed changes.
                    animatorController.UpdateInternalData(Cadence, rawSpeed);
                }

                lastSpeed = rawSpeed;
            }

            // Effort changes reach the Animator only while moving, unpaused and out of warmup, and
            // no more than once per two seconds; a level set during those two seconds is applied
            // after they pass if it still differs.
            if (lastSpeed > 0f && lastDifficultyLevel != DifficultyLevel && !lastPauseState && !Warmup && Math.Abs(Time.time - lastDiffLevelChange) > 2f) {
                lastDifficultyLevel = DifficultyLevel;

                if (animator != null) {
                    animator.SetInteger(AnimatorHash.difficultyMode, lastDifficultyLevel);
                    animator.SetTrigger(AnimatorHash.padallingChanged);
                }

                lastDiffLevelChange = Time.time;
            }

            // A visibility change updates every avatar renderer and discards the pending set,
            // since those renderers are covered by the full pass.
            if (lastVisibilitylevel != VisibilityLevel) {
                foreach (Renderer rend in AvatarSetup.AllRenderers) {
                    if (rend != null) {
                        rend.enabled = VisibilityLevel > 0f;
                    }
                }
                UpdateRiderRenderersAlpha(AvatarSetup.AllRenderers);
                UpdateBasicShadowRendererAlpha();
                riderRenderesToUpdate.Clear();
                lastVisibilitylevel = VisibilityLevel;
            } else if (riderRenderesToUpdate.Count > 0) {
                // With unchanged visibility, only newly added part renderers get the current
                // enabled state and opacity.
                foreach (Renderer rend in riderRenderesToUpdate) {
                    rend.enabled = VisibilityLevel > 0f;
                }
                UpdateRiderRenderersAlpha(riderRenderesToUpdate);
                riderRenderesToUpdate.Clear();
            }
        }

        private void FixedUpdate() {
            if (animator != null && !Paused && (Speed > 0f) && !animator.GetBool(AnimatorHash.prestartIdle)) {
                // Below SpeedLimitForWheelRotation the speed is used directly; at or above it a
                // fixed value is used instead.
                double angularSpeed = 360 * (Speed < SpeedLimitForWheelRotation ? Speed : 2.3463451135114624);
                // The per-step rotation is clamped to between 0 and 6.5 degrees, and both wheels
                // turn by the same amount.
                float newRot = (float)VTMath.Clamp(VTMath.Lerp(0.0, 0.0, MaxAngularSpeed, 6.5, angularSpeed), 0.0, 6.5);
                wheelFront.transform.Rotate(Vector3.right, newRot);
                wheelRear.transform.Rotate(Vector3.right, newRot);
            }
        }

        /// <summary>
        /// Re-applies the cached randomizer, effort, pause and idle-block state to the Animator
        /// each time the component is enabled.
        /// </summary>
        private void OnEnable() {
            PlanNextLook();
            if (animator != null) {
                animator.SetFloat(AnimatorHash.randomizer, UnityEngine.Random.value);

                animator.SetInteger(AnimatorHash.difficultyMode, lastDifficultyLevel);


                if (lastPauseState) {
                    animator.SetTrigger(AnimatorHash.trainingPause);
                } else {
                    animator.SetTrigger(AnimatorHash.padallingChanged);
                }

                animator.SetBool(AnimatorHash.blockIdle, LockIdleAnimations);
            }
        }

        protected void Start() {
            if (animator != null) {
                animator.SetFloat(AnimatorHash.randomizer, UnityEngine.Random.value);
                // A random idle playback speed between 0.667 and 1.333 keeps several riders from
                // animating in step.
                animator.SetFloat(AnimatorHash.idleAnimSpeed, UnityEngine.Random.Range(0.667f, 1.333f));
            }
            PlanNextLook();
        }

        /// <summary>
        /// Writes to the Animator only on a real change, so repeated assignments of the same value
        /// cost nothing.
        /// </summary>
        public bool LockIdleAnimations {
            get { return lockIdleAnimations; }
            set {
                if (value != lockIdleAnimations) {
                    if (animator != null) {
                        animator.SetBool(AnimatorHash.blockIdle, value);
                    }
                    lockIdleAnimations = value;
                }
            }
        }

        private void PlanNextLook() {
            // Next look-around happens 12 to 180 seconds from now, and the idle speed is
            // re-randomised at the same time.
            lookTime = Time.time + UnityEngine.Random.Range(12f, 180f);
            if (animator != null) {
                animator.SetFloat(AnimatorHash.idleAnimSpeed, UnityEngine.Random.Range(0.667f, 1.333f));
            }
        }

        private void UpdateDiffciulityLevel() {
            // Average divides the window sum by MaxTurnAngleChange, which is 10, the same as the
            // number of slots; this value uses the previous sum on frames without a new sample.
            float AvgPower = PowerWinSum / MaxTurnAngleChange;

            // Samples Power at most once per second, overwriting the oldest slot in the ring.
            if (Math.Abs(Time.time - lastPowerWinWrite) >= 1f) {
                lastPowerWinIndex += 1;
                lastPowerWinIndex = lastPowerWinIndex % PowerWindowSize;
                PowerWinSum -= powerWindow[lastPowerWinIndex];
                powerWindow[lastPowerWinIndex] = Power;
                PowerWinSum += Power;
                lastPowerWinWrite = Time.time;
                AvgPower = PowerWinSum / MaxTurnAngleChange;

                // powerPeakSum counts consecutive samples above 1.2 times the average at more than
                // 2 power per unit weight; for example, ten slots of 200 and a new 260 with weight
                // 70 give sum 2060, average 206, and 260 > 247.2 with 3.7 > 2, so the count rises.
                if (Power > AvgPower * 1.2f && Power / Weight > 2f) {
                    powerPeakSum += 1;
                } else {
                    powerPeakSum = 0;
                }
            }

            // A peak is any of: power per weight above 8, more than two consecutive rising
            // samples, or power above three times the average at more than 2 per weight; with
            // Weight zero and positive Power the ratio is infinite and counts as a peak.
            if (Power / Weight > 8f || powerPeakSum > 2 || (Power > AvgPower * 3f && Power / Weight > 2f)) {
                lastPowerPeak = Time.time;
            }

            // Level 2 holds for two seconds after the last peak, then falls to 1 above 2 power per
            // weight, otherwise 0.
            if (Math.Abs(Time.time - lastPowerPeak) < 2f) {
                DifficultyLevel = 2;
            } else if (Power / Weight > 2f) {
                DifficultyLevel = 1;
            } else {
                DifficultyLevel = 0;
            }
        }

        /// <summary>
        /// One property block is reused across renderers; GetPropertyBlock refills it from each
        /// renderer first, so other properties on that renderer are kept.
        /// </summary>
        private void UpdateRiderRenderersAlpha(IList<Renderer> renderers) {
            MaterialPropertyBlock bl = new MaterialPropertyBlock();
            foreach (Renderer rend in renderers) {
                UpdateRiderRendererAlpha(rend, bl);
            }
        }

        private void UpdateRiderRenderersAlpha(HashSet<Renderer> renderers) {
            MaterialPropertyBlock bl = new MaterialPropertyBlock();
            foreach (Renderer rend in renderers) {
                UpdateRiderRendererAlpha(rend, bl);
            }
        }

        /// <summary>
        /// Null entries are skipped because destroyed renderers can remain in the lists.
        /// </summary>
        private void UpdateRiderRendererAlpha(Renderer renderer, MaterialPropertyBlock block) {
            if (renderer == null)
                return;
            renderer.GetPropertyBlock(block);
            block.SetFloat(ShaderID.opacity, VisibilityLevel);
            renderer.SetPropertyBlock(block);
        }

        private void UpdateBasicShadowRendererAlpha() {
            if (basicShadowRenderer == null)
                return;
            MaterialPropertyBlock bl = new MaterialPropertyBlock();
            basicShadowRenderer.GetPropertyBlock(bl);
            bl.SetFloat(ShaderID.opacity, VisibilityLevel);
            basicShadowRenderer.SetPropertyBlock(bl);
        }

        private void UpdateAmbientLighting() {
            // Truncates the fractional video frame to pick that frame's spherical-harmonics
            // lighting; nothing changes when the route has no data or the frame is past its end.
            int index = (int)frame;
            if (Route.SphericalHarmonics != null && index < Route.SphericalHarmonics.Length) {
                foreach (Renderer rend in AvatarSetup.AllRenderers) {
                    if (rend == null) continue;
                    MaterialPropertyBlock prop = new MaterialPropertyBlock();
                    rend.GetPropertyBlock(prop);
                    PeldaRia.Utils.SHUtils.SetSHCoefficientsToPropertyBlock(Route.SphericalHarmonics[index], prop, RenderSettings.ambientIntensity);
                    rend.SetPropertyBlock(prop);
                }
            }
        }

        /// <summary>
        /// Queues the new part's renderers so the next Update gives them the current visibility and
        /// opacity.
        /// </summary>
        private void OnPartAdded(ARAvatarSetup.UsedPartData partData) {
            foreach (Renderer rend in partData.AllRenderers) {
                riderRenderesToUpdate.Add(rend);
            }
        }

        public void TriggerLiveSegmentFinishAnimation(bool competitorBeaten) {
            int[] baseOptions = { AnimatorHash.LiveSegmentFinishNormal1, AnimatorHash.LiveSegmentFinishNormal2 };
            int[] extendedOptions = { AnimatorHash.LiveSegmentFinishOvercome1, AnimatorHash.LiveSegmentFinishOvercome2 };

            // Chooses between the two overcome variants when a competitor was beaten, otherwise
            // between the two normal ones.
            int[] animValues = competitorBeaten ? extendedOptions : baseOptions;
            System.Random rnd = new System.Random();
            int randomIndex = rnd.Next(animValues.Length);

            if (animator != null) {
                // CrossFade's duration here is in normalized time of the current state, not in
                // seconds.
                animator.CrossFade(animValues[randomIndex], 1f);
            }
        }


    }
}
