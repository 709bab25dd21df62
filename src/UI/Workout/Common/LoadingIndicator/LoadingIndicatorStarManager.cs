/*
 * Moves two star transforms to random heights on each pass of an animation clip, through an
 * animation event added at the clip's start that calls RandomizePosition.
 */
using UnityEngine;

namespace Sydenor.UI.Workout.Common.LoadingIndicator
{
    public class LoadingIndicatorStarManager : MonoBehaviour
    {
        public Animation Animation;
        public Transform Star1;
        public Transform Star2;

        private void Awake()
        {
            if (Animation.clip.events.Length == 0)
            {
                var animationEvent = new AnimationEvent();
                animationEvent.functionName = nameof(RandomizePosition);
                Animation.clip.AddEvent(animationEvent);
            }
        }

        public void RandomizePosition()
        {
            // The integer Random.Range excludes its upper bound, so Y lands in -110..125, X is
            // kept and Z is reset to 0.
            Star1.localPosition = new Vector3(Star1.localPosition.x, Random.Range(-110, 126), 0);
            Star2.localPosition = new Vector3(Star2.localPosition.x, Random.Range(-110, 126), 0);
        }
    }
}
