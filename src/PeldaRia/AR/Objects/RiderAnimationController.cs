using UnityEngine;

namespace PeldaRia.AR.Objects
{
    /// <summary>
    /// Drives a rider's animator from the rider's cadence and speed: the pedalling animation
    /// plays at the rider's cadence (it is made for <see cref="AnimationCadence"/> rpm); standing
    /// and stopping animations play at their own speed.
    /// </summary>
    public class RiderAnimationController : MonoBehaviour
    {
        /// <summary>The cadence, rpm, at which the pedalling animation plays at its own speed.</summary>
        public const float AnimationCadence = 90f;

        private static readonly int SpeedParameter = Animator.StringToHash("speed");
        private static readonly int CadenceParameter = Animator.StringToHash("cadence");

        private Animator animator;

        private void Awake()
        {
            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Takes the rider's cadence (rpm) and speed (m/s).
        /// </summary>
        public void UpdateInternalData(float cadence, float speed)
        {
            if (animator == null)
            {
                return;
            }

            animator.SetFloat(SpeedParameter, speed);
            animator.SetFloat(CadenceParameter, cadence);
            animator.speed = speed > 0f && cadence > 0f ? cadence / AnimationCadence : 1f;
        }
    }
}
