/*
 * Extends the display-only rating row so that each star can be clicked. Clicking the n-th star
 * first reports n through RatingChangedAction and then fills the first n stars through SetRating.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common
{
    /// <summary>
    /// Rating view that controls the rating itself
    /// </summary>
    public class InteractiveRatingView : RatingView
    {
        public Action<int> RatingChangedAction
        {
            get;
            set;
        }

        protected override void Initialize()
        {
            base.Initialize();

            for (int i = 0; i < MaxRating; i++)
            {
                UIImage icon = GetIcon(i);
                
                // Each star gets a Unity Button to receive clicks and a MouseOverPointer
                // component.
                Button buttonComponent = icon.AddComponent<Button>();
                icon.AddComponent<MouseOverPointer>();
                
                buttonComponent.onClick.AddListener(
                    () =>
                    {
                        // The star's position among this view's children is looked up at click
                        // time. That position is 0-based, so adding 1 gives a rating from 1 to
                        // MaxRating.
                        RatingChangedAction?.Invoke(GetIndex(icon.transform) + 1);
                        SetRating(GetIndex(icon.transform) + 1);
                    });
            }
        }

        private int GetIndex(UnityEngine.Transform t)
        {
            // Linear search over this view's children; -1 means not found, which after the +1
            // becomes rating 0 and leaves every star empty.
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) == t)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
