/*
 * Shows MaxRating star images, read back as children 0 to 4 of this view, and colours the first
 * rating of them. TrimSize fits the view to the stars with Space between them, while
 * LayoutChildren spreads the stars over whatever Width the view has. With 20 px stars and Space 4,
 * TrimSize gives 5 × 20 + 4 × 4 = 116 px, and LayoutChildren then finds a gap of (116 − 100) / 4 =
 * 4 and places the stars at 0, 24, 48, 72 and 96.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Rating
{
    public class RatingView : UIRect
    {
        private static readonly Color SetColor = Colors.Yellow;
        private static readonly Color UnsetColor = Colors.White;

        public const int MaxRating = 5;

        protected virtual int Space => 4;

        protected virtual string StarPath => "Images/Icons/icon-star";

        protected override void Initialize()
        {
            base.Initialize();
            for (int i = 0; i < MaxRating; ++i)
            {
                var image = Create<UIImageView>(transform);
                image.name = "starImage";
                image.Image.Sprite = Resources.Load<Sprite>(StarPath);
                image.Image.Size = image.Image.NativeSize / 2.0f;
                image.Size = image.Image.NativeSize / 2.0f;
            }

            TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            float starWidth = GetStarImage(0).Width;
            float fullStarWidth = MaxRating * starWidth;
            float space = (Width - fullStarWidth) / (MaxRating - 1);

            for (int i = 0; i < MaxRating; ++i)
            {
                var image = GetStarImage(i);
                image.Left = (i * (starWidth + space));
                image.CenterY = 0.5f * Height;
            }
        }

        public void TrimSize()
        {
            var star = GetStarImage(0);
            Height = star.Height;
            Width = MaxRating * star.Width + (MaxRating - 1) * Space;
        }

        /// <summary>
        /// A rating of 0 or less leaves every star white, and 5 or more makes all of them yellow.
        /// </summary>
        public void SetRating(int rating)
        {
            for (int i = 0; i < MaxRating; ++i)
            {
                var image = GetStarImage(i);
                image.Color = i < rating ? SetColor : UnsetColor;
            }
        }

        protected UIImageView GetStarImage(int index)
        {
            return transform.GetChild(index).GetComponent<UIImageView>();
        }
    }
}
