/*
 * Drives the rider model's animator so it keeps moving while idle. Setup fetches the wheels and
 * sets the lock flag. When an animator is already held, Setup copies its parameters and layer 0
 * and 1 states into the model's animator; otherwise it starts in stopped mode and plans the first
 * look. FixedUpdate reapplies the rotation, switches between pedaling and stopped once a mode has
 * run over 15 seconds, feeds a random randomizer value, and fires a random look trigger every 6 to
 * 15 seconds. GetModelSkeleton picks the male or female biker prefab.
 */
using System.Threading.Tasks;
using PeldaRia.AR;
using Caliburn.Micro;
using NLog;
using UnityEngine;

namespace Sydenor.UI.Common.Models
{
    public abstract class RiderModelView : BaseModelView
    {
        /// <summary>
        /// Parameter hashes are computed once and used for every animator call; each string must
        /// match the controller's parameter name exactly.
        /// </summary>
        protected struct AnimatorHash
        {
            public static int speed              = Animator.StringToHash("speed");
            public static int win                = Animator.StringToHash("win");
            public static int cadence            = Animator.StringToHash("cadence");
            public static int slope              = Animator.StringToHash("slope");
            public static int rideStop           = Animator.StringToHash("ride_stop");
            public static int randomizer         = Animator.StringToHash("randomizer");
            public static int difficultyMode      = Animator.StringToHash("difficulity_mode");
            public static int padallingChanged = Animator.StringToHash("padalling_changed");
            public static int trainingPause       = Animator.StringToHash("training_pause");
            public static int trainingResume      = Animator.StringToHash("training_resume");
            public static int look_left           = Animator.StringToHash("LookLeft");
            public static int look_right          = Animator.StringToHash("LookRight");
            public static int look_down           = Animator.StringToHash("LookDown");
            public static int blockIdle           = Animator.StringToHash("BlockIdle");
            public static int idleAnimSpeed       = Animator.StringToHash("IdleAnimationSpeed");
            public static int prestartIdle        = Animator.StringToHash("InPrestartIdle");
            public static int lockChanges         = Animator.StringToHash("LockImmediateChanges");        
        }
        
        private Transform wheelRear;
        private Transform wheelFront;

        private bool  pedalingMode;
        private float lookTime;
        /// <summary>
        /// Seconds spent in the current mode: it is reset to 0 by SetPedalingMode and checked
        /// against 15 in UpdateModelTransform.
        /// </summary>
        private float modeElapsedTime = 12f;
        private Animator animator;

        public override async Task Setup(Backend.Avatar.Model.UserAvatarSetup setup, System.Threading.CancellationToken ct = default)
        {
            await base.Setup(setup, ct);
            
            if (ct.IsCancellationRequested) {
                return;
            }

            // The wheel transforms are refetched on every Setup, since the model may have been
            // rebuilt.
            avatarSetup.GetWheels(ref wheelFront, ref wheelRear);
            
            // With an animator already held, Setup locks it and copies state, and skips the
            // stopped-mode reset and look planning.
            if (animator != null)
            {
                animator.SetBool(AnimatorHash.lockChanges, true);
                CopyAnimatorValues(animator);
                return;
            }

            // SetPedalingMode fetches the animator itself when none is held, so this works before
            // the next line assigns it.
            SetPedalingMode(false);
            
            animator = model.GetComponent<Animator>();
            animator.SetBool(AnimatorHash.lockChanges, true);

            PlanNextLook();
        }

        /// <summary>
        /// Bool, float and int parameters are copied by hash; trigger parameters fall through the
        /// switch. Layers 0 and 1 then cross-fade with zero duration into the source state at its
        /// fractional time, so a normalizedTime of 2.35 resumes at 0.35.
        /// </summary>
        public void CopyAnimatorValues(Animator animatorRef)
        {
            animator = model.GetComponent<Animator>();

            foreach (var param in animatorRef.parameters)
            {
                switch (param.type)
                {
                    case AnimatorControllerParameterType.Bool:
                        animator.SetBool(param.nameHash, animatorRef.GetBool(param.nameHash));
                        break;
                    case AnimatorControllerParameterType.Float:
                        animator.SetFloat(param.nameHash, animatorRef.GetFloat(param.nameHash));
                        break;
                    case AnimatorControllerParameterType.Int:
                        animator.SetInteger(param.nameHash, animatorRef.GetInteger(param.nameHash));
                        break;
                }
            }

            var state = animatorRef.GetCurrentAnimatorStateInfo(0);
            if (animator.HasState(0, state.fullPathHash))
            {
                animator.CrossFade(state.fullPathHash, 0f, 0, state.normalizedTime % 1);
            }
            state = animatorRef.GetCurrentAnimatorStateInfo(1);
            if (animator.HasState(1, state.fullPathHash))
            {
                animator.CrossFade(state.fullPathHash, 0f, 1, state.normalizedTime % 1);
            }
        }

        /// <summary>
        /// Only "male" and "female" are matched; any other value gets the male prefab.
        /// </summary>
        protected override GameObject GetModelSkeleton(string gender)
        {
            return gender switch
            {
                "male" => ARModelLoader.GetBikerMalePrefab(),
                "female" => ARModelLoader.GetBikerFemalePrefab(),
                _ => ARModelLoader.GetBikerMalePrefab(),
            };
        }

        protected override async Task SetupModelAsync(Backend.Avatar.Model.UserAvatarSetup setup, System.Threading.CancellationToken ct = default)
        {
            await base.SetupModelAsync(setup, ct);

            if (ct.IsCancellationRequested) {
                return;
            }

            // Unity's bool conversion is false for a destroyed object as well as for null, so a
            // rebuilt model's animator replaces a stale reference.
            bool isAnimatorAvailable = animator;
            if (!isAnimatorAvailable)
            {
                animator = model.GetComponent<Animator>();
            }    
        }

        private void FixedUpdate()
        {
            if (model)
            {
                UpdateModelTransform();

                // Without an animator this returns without replanning, so the look is retried on
                // the next step. Planning comes before the pre-start check, so a skipped look
                // still waits a full interval.
                if (Time.time > lookTime)
                {
                    if (!animator)
                    {
                        return;
                    }

                    PlanNextLook();

                    // do not show head and hands when in pre-start
                    if (animator.GetBool(AnimatorHash.prestartIdle))
                    {
                        return;
                    }

                    // The integer Range excludes 3, so one of the three look triggers fires each
                    // time.
                    switch (Random.Range(0, 3))
                    {
                        case 0:
                            animator.SetTrigger(AnimatorHash.look_down);
                            break;
                        case 1:
                            animator.SetTrigger(AnimatorHash.look_left);
                            break;
                        case 2:
                            animator.SetTrigger(AnimatorHash.look_right);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
           
            // Rotation is applied on enable so it is correct before the first fixed step.
            if (model)
            {
                UpdateModelTransform();
            }
        }

        private void UpdateModelTransform()
        {
            model.transform.localRotation = GetModelRotation();

            // Example: with 0.02 s fixed steps, the toggle happens on the first step after the
            // counter passes 15, so each mode lasts just over 15 seconds.
            if (modeElapsedTime > 15f)
            {
                SetPedalingMode(!pedalingMode);
            }

            modeElapsedTime += Time.fixedDeltaTime;

            if (animator)
            {
                // The randomizer gets a new value on every fixed step.
                animator.SetFloat(AnimatorHash.randomizer, Random.value);
            }
        }

        private void PlanNextLook()
        {
            // The next look comes 6 to 15 seconds from now, and the idle animation speed is
            // re-rolled between 0.667 and 1.333.
            lookTime = Time.time + Random.Range(6f, 15f);
            if (animator)
            {
                animator.SetFloat(AnimatorHash.idleAnimSpeed, Random.Range(0.667f,
                    1.333f));
            }
        }

        /// <summary>
        /// Pedaling sets difficulty mode 2, cadence 60 and speed 10 and fires the pedaling trigger;
        /// stopping zeroes speed and fires ride_stop. Both record the mode and restart the timer.
        /// </summary>
        private void SetPedalingMode(bool pedaling)
        {
            if (!animator)
            {
                animator = model.GetComponent<Animator>();
            }

            if (pedaling)
            {
                animator.SetInteger(AnimatorHash.difficultyMode, 2);
                animator.SetFloat(AnimatorHash.cadence, 60);
                animator.SetFloat(AnimatorHash.speed, 10);
                animator.SetTrigger(AnimatorHash.padallingChanged);
            }
            else
            {
                animator.SetFloat(AnimatorHash.speed, 0);
                animator.SetTrigger(AnimatorHash.rideStop);
            }

            pedalingMode = pedaling;
            modeElapsedTime = 0;
        }
    }
}
