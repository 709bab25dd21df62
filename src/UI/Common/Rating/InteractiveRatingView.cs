/*
 * Makes a five-star rating clickable: each star image gets a corner radius of half its height, a
 * MouseOverPointer component and a Button whose click reports and then applies a 1-based rating.
 */
using PeldaRia.UI;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Rating
{
    public class InteractiveRatingView : RatingView
    {
        public Button[] Buttons { get; private set; } = new Button[5];

        /// <summary>
        /// Gets the 1-based rating on each star click before SetRating runs; if null, the rating is
        /// still set.
        /// </summary>
        public Action<int> RatingChangedAction { get; set; }

        protected override int Space
        {
            get { return 30; }
        }

        protected override string StarPath
        {
            get { return "Images/Icons/bigicon-star"; }
        }

        public void SetIconSize(Vector2 size)
        {
            for (int i = 0; i < 5; i++)
            {
                GetStarImage(i).Size = size;
            }

            TrimSize();
        }

        protected override void Initialize()
        {
            base.Initialize();

            for (int i = 0; i < 5; ++i)
            {
                UIImageView image = GetStarImage(i);
                image.SetCornerRadius(image.Height / 2.0f);
                image.AddComponent<MouseOverPointer>();

                Button button = image.AddComponent<Button>();
                // The rating is the star's position among this view's direct children at click
                // time, not i: the first child gives 1, and a star that is not a direct child
                // gives -1 + 1 = 0.
                button.onClick.AddListener(() => RatingChangedAction?.Invoke(GetIndex(image.transform) + 1));
                button.onClick.AddListener(() => SetRating(GetIndex(image.transform) + 1));

                Buttons[i] = button;
            }
        }

        private int GetIndex(Transform t)
        {
            for (int i = 0; i < transform.childCount; ++i)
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
