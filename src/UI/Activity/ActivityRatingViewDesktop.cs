/*
 * Builds the desktop rating card on top of ActivityRatingViewBase. Initialize adds a black
 * circular badge holding a yellow star, then restyles the title label, the info label and the
 * rating icons that the base view provides. LayoutChildren runs the base layout first, then stacks
 * the badge, the title and the info text down from the top and pins the rating row to the bottom.
 */
using UnityEngine;
using PeldaRia.UI;

namespace Sydenor.UI.Activity
{
    public class ActivityRatingViewDesktop : ActivityRatingViewBase
    {
        private const string StarIcon = "Images/Icons/icon-star";
        protected UIView iconBackgroundView;
        protected UIImage icon;

        protected override int ViewHeight => 186;

        protected override int ViewWidth => 214;

        protected override void Initialize()
        {
            base.Initialize();
            iconBackgroundView = UIRect.Create<UIView>(transform);
            iconBackgroundView.name = nameof(iconBackgroundView);
            iconBackgroundView.Size = new Vector2(42, 42);
            // A radius of 21 is half of the 42 side, so the badge is drawn as a circle.
            iconBackgroundView.SetCornerRadius(21);
            iconBackgroundView.BackgroundColor = Colors.Black;

            icon = UIRect.Create<UIImage>(iconBackgroundView.transform);
            icon.name = nameof(icon);
            icon.Sprite = Resources.Load<Sprite>(StarIcon);
            icon.Size = new Vector2(16, 16);
            icon.Color = Colors.Yellow;

            titleLabel.Height = 19;
            titleLabel.Alignment = TextAnchor.MiddleCenter;
            titleLabel.FontSize = 16;

            infoTextLabel.Height = 17;
            infoTextLabel.Alignment = TextAnchor.MiddleCenter;
            infoTextLabel.FontSize = 14;

            RatingView.SetIconSize(new Vector2(30, 29));
        }

        protected override void LayoutChildren()
        {
            // The base layout runs first, so the placements below take the final say.
            base.LayoutChildren();
            iconBackgroundView.Layout(0.5f, 0f, 0.5f, 0f, anchorY: 15f);
            icon.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            titleLabel.Width = Width;
            titleLabel.Layout(0.5f, 0f, 0.5f, 0f, anchorY: 69);
            infoTextLabel.Width = Width;
            infoTextLabel.Layout(0.5f, 0f, 0.5f, 0f, anchorY: 89);
            // The rating row is 30 narrower than the card, for example 214 - 30 = 184, which
            // leaves 15 on each side once it is centred.
            RatingView.Size = new Vector2(ViewWidth - 30, 29);
            // Anchored to the bottom centre and lifted 18 from the bottom edge.
            RatingView.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 18);
        }
    }
}
