/*
 * Plays Animator states chosen by index and remembers the clip at the same position, so callers
 * can ask how long the last animation runs. A second class sets up a rendered-texture model view
 * for a level-up model by passing fixed placement, camera and light values to its base Setup.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Career {
    public class AnimatedModelComponent : MonoBehaviour {
        [SerializeField] private Animator animator;
        [SerializeField] private string[] animationNames;
        /// <summary>
        /// Added to every index passed to Play before the state name and the controller clip are
        /// looked up; it may be negative.
        /// </summary>
        [SerializeField] private int indexOffset;
  
        /// <summary>
        /// Set only when Play gets as far as calling the Animator, so it keeps the previous clip
        /// when a call is rejected.
        /// </summary>
        private AnimationClip lastClip;
        
        /// <summary>
        /// Returns without doing anything if the requested index is negative, past the end, or
        /// names a null or blank entry, or if the shifted index falls outside the names or the
        /// controller's clip list. Example: with indexOffset 1 and index 2, state name 3 is played
        /// and clip 3 is recorded.
        /// </summary>
        public void Play(int index) {
            if(animationNames == null || index < 0 || animationNames.Length <= index || animationNames[index] == null || String.IsNullOrWhiteSpace(animationNames[index])) return;
            int shiftedIndex = index + indexOffset;
            if(shiftedIndex < 0 || animationNames.Length <= shiftedIndex || animator.runtimeAnimatorController.animationClips.Length <= shiftedIndex) return;

            // indexOffset shifts the clip and name lookup; the shifted index is range checked
            // against both arrays above.
            animator.Play(animationNames[shiftedIndex]);
            // The clip is taken by its position in the controller's clip list, so the length only
            // matches when that list is in the same order as animationNames.
            lastClip = animator.runtimeAnimatorController.animationClips[shiftedIndex];
        }


        public float GetCurrentAnimationLength()
        {
            // Returns 0 until Play has succeeded at least once.
            return lastClip != null ? lastClip.length : 0;
        }
    }
    
     public class LevelUpRenderedTextureModelAnimatorView : RenderedTextureModelAnimatorView {
        protected override void Initialize()
        {
            // Base initialization runs before Setup, which receives the resource path, the render
            // size and the camera and light settings.
            base.Initialize();
            
            Setup("LevelUp Animated Model", "AnimatedObjects/LevelUp/LevelUp",
                new Vector2Int(800, 800),
                new Vector3(-150f, 0, 0),
                new Vector3(0, 90f, 0),
                23,
                new CameraSetup(60, new Vector3(2.61f, -0.295f, 0), new Vector3(0, 270f, 0)),
                new LightSetup[] {
                    new LightSetup(LightType.Directional, 1, new Vector3(1, 10, -1), new Vector3(34.0121041f, 278.27997f, 280.0625f)),
                    new LightSetup(LightType.Directional, 0, new Vector3(1, 10, -1), new Vector3(60, 260, 260))
                });
        }
    }
}
