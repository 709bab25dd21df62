/*
 * Shows a row of MaxRating star icons with the first n filled and does not react to input. The
 * stars are created as this view's first children, and GetIcon finds them by child index, so they
 * have to stay at child positions 0 to MaxRating − 1. SetRating swaps sprite and colour per star,
 * and the colour, size and spacing setters update the existing stars. TrimSize sizes the view to
 * fit the row, and LayoutChildren places the stars from left to right.
 */
using UnityEngine;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Common
{
    /// <summary>
    /// Rating view that just shows the rating. Doesn't respond to user input
    /// </summary>
    public class RatingView : UIRect
    {
        private const string BaseIconPath = "Images/Workouts/Icons/icon-star-base";
        private const string FillIconPath = "Images/Workouts/Icons/icon-star-filled";

        /// <summary>
        /// Number of icons to show as rating icons
        /// </summary>
        protected const int MaxRating = 5;

        /// <summary>
        /// Default size of the rating icons
        /// </summary>
        private const int DefaultIconSize = 16;

        /// <summary>
        /// Default space between the rating icons
        /// </summary>
        private const int DefaultSpacing = 0;

        /// <summary>
        /// Colours for empty stars and filled stars.
        /// </summary>
        private Color baseColor = Colors.Workouts.Light;
        private Color fillColor = Colors.Workouts.Jonquil;

        private Sprite baseSprite;
        private Sprite fillSprite;

        /// <summary>
        /// Starts equal to DefaultIconSize in both directions.
        /// </summary>
        private Vector2 iconSize = new Vector2(16, 16);

        /// <summary>
        /// Starts at 0, the same as DefaultSpacing.
        /// </summary>
        private int spacing;

        public Vector2 IconSize
        {
            get { return iconSize; }
            set
            {
                iconSize = value;
                // Resizes every star and requests a relayout; the view's own size stays the same
                // until TrimSize is called.
                UpdateIconSize();
            }
        }

        public int Spacing
        {
            get { return spacing; }
            set
            {
                spacing = value;
                NeedsLayoutChildren = true;
            }
        }

        public Color BaseColor
        {
            get { return baseColor; }
            set
            {
                baseColor = value;
                // Recolours the existing stars while keeping each one's filled or empty state.
                SetColors();
            }
        }

        public Color FillColor
        {
            get { return fillColor; }
            set
            {
                fillColor = value;
                SetColors();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            baseSprite = Resources.Load<Sprite>(BaseIconPath);
            fillSprite = Resources.Load<Sprite>(FillIconPath);

            for (int i = 0; i < MaxRating; i++)
            {
                UIImage icon = UIRect.Create<UIImage>(transform);
                icon.Sprite = baseSprite;
                icon.Color = baseColor;
                icon.Size = IconSize;
            }
        }

        public void SetRating(int rating)
        {
            // Only the upper bound is checked; a rating of 0 or below leaves every star empty,
            // because no index is less than it.
            if (rating > MaxRating)
            {
                throw new System.ArgumentOutOfRangeException("rating");
            }

            for (int i = 0; i < MaxRating; i++)
            {
                UIImage icon = GetIcon(i);
                icon.Sprite = (i < rating) ? fillSprite : baseSprite;
                icon.Color = (i < rating) ? FillColor : BaseColor;
            }
        }

        public void TrimSize()
        {
            Height = IconSize.y;
            // With 16-wide icons and spacing 4, the width is 16 × 5 + 4 × 4 = 96.
            Width = IconSize.x * MaxRating + Spacing * (MaxRating - 1);
        }

        private void UpdateIconSize()
        {
            for (int i = 0; i < MaxRating; i++)
            {
                GetIcon(i).Size = IconSize;
            }

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float x = 0;

            for (int i = 0; i < MaxRating; i++)
            {
                var icon = GetIcon(i);
                icon.Left = x;
                // Each star starts Spacing units after the previous star's right edge.
                x = icon.Right + Spacing;
            }
        }

        private void SetColors()
        {
            for (int i = 0; i < RatingView.MaxRating; i++)
            {
                var icon = GetIcon(i);
                // A star's filled state is read from the sprite it currently shows, so this
                // depends on the base and fill sprites being different objects.
                if (icon.Sprite == baseSprite)
                {
                    icon.Color = BaseColor;
                }
                else
                {
                    icon.Color = FillColor;
                }
            }
        }

        protected UIImage GetIcon(int index)
        {
            // Index is a child position and is valid only for the stars created in Initialize.
            return transform.GetChild(index).GetComponent<UIImage>();
        }
    }
}
