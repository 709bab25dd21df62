/*
 * Draws a square card with a title in the top-left corner, a career-point icon from Resources in
 * the center, and the formatted lifetime points along the bottom. Set changes only the points
 * text. LayoutChildren places every child from the current size and the 24-unit side inset.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
    public class LifetimeCareerPointsView : UIView
    {
        private const string CareerPointIconPath = "Images/Workouts/career-point";

        public const int ReferenceSize = 240;
        private const int IconSize = 80;
        private const int SideInset = 24;

        private UILabel titleLabel;
        private UILabel pointsLabel;
        private UIImage iconView;

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(ReferenceSize, ReferenceSize);
            SetCornerRadius(16);
            BackgroundColor = Colors.Workouts.Surface;
            titleLabel = LabelFactory.Create(transform, I18n.Other.Get("lifetimeExperience"), 18, Fonts.Workouts.Roboto500);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.Workouts.Light;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            pointsLabel = LabelFactory.Create(transform, SideInset, Fonts.Workouts.Roboto700);
            pointsLabel.name = "pointsLabel";
            pointsLabel.Color = Colors.Workouts.White;
            pointsLabel.Alignment = TextAnchor.MiddleCenter;
            // Overflow keeps the number on one line, even if it runs past the label's width.
            pointsLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            iconView = UIRect.Create<UIImage>(transform);
            iconView.name = "iconView";
            iconView.Sprite = Resources.Load<Sprite>(CareerPointIconPath);
            iconView.Size = new Vector2(IconSize, IconSize);
        }

        /// <summary>
        /// CareerHelper does the formatting. Layout is not requested, since the label's size is
        /// fixed in LayoutChildren whatever its text.
        /// </summary>
        public void Set(int coins)
        {
            pointsLabel.Text = Backend.Career.CareerHelper.FormatCareerPoints(coins);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            titleLabel.TrimSize(Width - (2 * SideInset));
            // At 240 square, the title is capped at 192 wide at (24, 16). The points label is 192
            // by 32, centered, with its bottom at 216.
            titleLabel.Position = new Vector2(SideInset, SideInset - 8);
            iconView.Center = Size / 2;
            pointsLabel.Size = new Vector2(Width - (2 * SideInset), 32);
            pointsLabel.CenterX = Width / 2;
            pointsLabel.Bottom = Height - SideInset;
        }
    }
}
