/*
 * Renders a card for the current career level: a logo on the left, the level name in the level's
 * color followed by the level number, and below them a line saying when the level was reached. Set
 * fills every part at once and requests layout. LayoutChildren scales both large fonts with the
 * card width and fits the name into the room left by the logo and the number. The logo stays
 * cleared and tinted to the background until its texture loads.
 */
using System;
using Sydenor.Backend.Career;
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
    public class CurrentCareerLevelView : UIView
    {
        /// <summary>
        /// The starting Size, and the width at which the name and number use the full 56 font size.
        /// </summary>
        public const int ReferenceWidth = 784;
        public const int ReferenceHeight = 240;

        private const int LogoSize = 160;
        private const int SideInset = 40;
        private const int ReferenceCareerLevelFontSize = 56;

        private UICachedRawImageView careerLevelImage;
        private UILabel careerLevelNameLabel;
        private UILabel careerLevelLabel;
        private UILabel careerInfoLabel;

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(ReferenceWidth, ReferenceHeight);
            SetCornerRadius(16);
            BackgroundColor = Colors.Workouts.Surface;

            careerLevelImage = UIRect.Create<UICachedRawImageView>(transform);
            careerLevelImage.name = "careerLevelImage";
            careerLevelImage.Size = new Vector2(LogoSize, LogoSize);
            // Loaded paints the logo again after download; the direct call covers the empty start
            // before Set supplies a URL.
            careerLevelImage.Loaded = UpdateCareerLevelImageColor;
            UpdateCareerLevelImageColor();

            careerLevelNameLabel = Factories.LabelFactory.Create(transform, ReferenceCareerLevelFontSize, Fonts.Workouts.BarlowCondensed500);
            careerLevelNameLabel.name = "careerLevelNameLabel";
            careerLevelNameLabel.Alignment = TextAnchor.MiddleLeft;
            careerLevelNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            careerLevelLabel = Factories.LabelFactory.Create(transform, ReferenceCareerLevelFontSize, Fonts.Workouts.BarlowCondensed500);
            careerLevelLabel.name = "careerLevelLabel";
            careerLevelLabel.Color = Colors.Workouts.White;
            careerLevelLabel.Alignment = TextAnchor.MiddleCenter;
            careerInfoLabel = Factories.LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            careerInfoLabel.name = "careerInfoLabel";
            careerInfoLabel.Color = Colors.Workouts.White;
            careerInfoLabel.Alignment = TextAnchor.MiddleLeft;
            careerInfoLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
        }

        /// <summary>
        /// A null completion date leaves the info line empty. Otherwise CareerHelper formats the
        /// date and places it into the localized sentence.
        /// </summary>
        public void Set(string logoUrl, string levelName, int level, Color levelColor, DateTime? completionDateUtc)
        {
            careerLevelImage.Url = logoUrl;
            UpdateCareerLevelImageColor();
            careerLevelNameLabel.Text = levelName;
            careerLevelNameLabel.Color = levelColor;
            careerLevelLabel.Text = level.ToString();
            if (completionDateUtc != null) {
                var date = CareerHelper.FormatDate((DateTime)completionDateUtc);
                careerInfoLabel.Text = string.Format(I18n.Other.Get("careerLevelReachedOn"), date);
            } else {
                careerInfoLabel.Text = "";
            }
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            careerLevelImage.Left = SideInset;
            careerLevelImage.CenterY = Height / 2;
            // The font shrinks with the width, but never below half size. Example: width 588 gives
            // 0.75 × 56 = 42; width 300 would give 0.38, which is clamped to 0.5 for 28.
            int careerLevelFontSize = (int)(Mathf.Clamp(Width / ReferenceWidth, 0.5f, 1) * ReferenceCareerLevelFontSize);
            careerLevelLabel.FontSize = careerLevelFontSize;
            careerLevelNameLabel.FontSize =  careerLevelFontSize;
            careerLevelLabel.TrimSize();
            // With the logo at its 160 size, the name starts at 40 + 160 + 40 = 240.
            float left = careerLevelImage.Right + SideInset;
            float levelSpacing = 12;
            // This is the most the name may take while leaving room for the number. Example: width
            // 784 and a 30-wide number give 784 - 40 - 30 - 12 - 240 = 462; a wider name is
            // trimmed again to that width and wraps.
            float minCareerLevelNameWidth = Width - SideInset - careerLevelLabel.Width -  levelSpacing - left;
            careerLevelNameLabel.TrimSize();
            if (careerLevelNameLabel.Width > minCareerLevelNameWidth) {
                careerLevelNameLabel.TrimSize(minCareerLevelNameWidth);
            }
            careerLevelNameLabel.Left = left;
            // At 43% of the height the name sits a little above center, which leaves room for the
            // info line under it.
            careerLevelNameLabel.CenterY = 0.43f *  Height;
            careerLevelLabel.Left = careerLevelNameLabel.Right + levelSpacing;
            careerLevelLabel.CenterY = careerLevelNameLabel.CenterY;
            left = careerLevelNameLabel.Left;
            // The info line wraps within the space from the name's left edge to the right inset.
            careerInfoLabel.TrimSize(Width - SideInset - left);
            careerInfoLabel.Left = left;
            careerInfoLabel.Top = careerLevelNameLabel.Bottom + 8;
        }

        private void UpdateCareerLevelImageColor()
        {
            if (careerLevelImage.IsLoaded) {
                careerLevelImage.Color = Color.white;
            } else {
                careerLevelImage.Texture = null;
                careerLevelImage.Color = BackgroundColor;
            }
        }
    }
}
