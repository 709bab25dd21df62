using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// Rebinds an animator, or gives it another controller, without losing its parameters:
    /// rebinding resets them, so they are read before and written back after.
    /// </summary>
    public static class AnimatorRefresher
    {
        /// <summary>
        /// Rebinds the animator (after its skeleton changed) and keeps its parameter values.
        /// Does nothing for a missing animator.
        /// </summary>
        public static void RebindSafe(Animator animator)
        {
            if (animator == null)
            {
                return;
            }

            var data = new AnimatorParamData();
            data.Read(animator);
            animator.Rebind();
            data.Write(animator);
        }

        /// <summary>
        /// Switches the animator to the controller, keeping the parameter values.
        /// </summary>
        public static void ReplaceController(Animator animator, RuntimeAnimatorController controller)
        {
            if (animator == null)
            {
                return;
            }

            var data = new AnimatorParamData();
            data.Read(animator);
            animator.runtimeAnimatorController = controller;
            animator.Rebind();
            data.Write(animator);
        }

        /// <summary>
        /// The values of an animator's float, int and bool parameters at one moment (triggers are
        /// not kept: they fire once).
        /// </summary>
        public class AnimatorParamData
        {
            private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
            private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
            private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

            public void Read(Animator animator)
            {
                floats.Clear();
                ints.Clear();
                bools.Clear();
                foreach (var parameter in animator.parameters)
                {
                    switch (parameter.type)
                    {
                        case AnimatorControllerParameterType.Float:
                            floats[parameter.nameHash] = animator.GetFloat(parameter.nameHash);
                            break;
                        case AnimatorControllerParameterType.Int:
                            ints[parameter.nameHash] = animator.GetInteger(parameter.nameHash);
                            break;
                        case AnimatorControllerParameterType.Bool:
                            bools[parameter.nameHash] = animator.GetBool(parameter.nameHash);
                            break;
                    }
                }
            }

            public void Write(Animator animator)
            {
                foreach (var pair in floats)
                {
                    animator.SetFloat(pair.Key, pair.Value);
                }

                foreach (var pair in ints)
                {
                    animator.SetInteger(pair.Key, pair.Value);
                }

                foreach (var pair in bools)
                {
                    animator.SetBool(pair.Key, pair.Value);
                }
            }
        }
    }
}
