/*
 * Large card with an upper-case title, a word-wrapped description limited to a fixed box, and a
 * row of info views along the bottom. Subclasses call Set to fill the text and AddInfoView to
 * create info views. LayoutChildren places the title at TextTopPosition and centers the
 * description between the title and the info-view row. It then lays out the active info views left
 * to right with InfoViewsSpacing between them.
 */
using System.Linq;
using UnityEngine;
using PeldaRia.UI;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Workout.Common.Cards
{
    public class CardBig : CardBase
    {
        public const float DefaultCardWidth = 1024;
        public const float DefaultCardHeight = 416;
        public const float Inset = 48f;

        protected UILabel TitleLabel;
        protected UILabel DescriptionLabel;

        /// <summary>
        /// Gap in pixels between adjacent active info views; subclasses may override it.
        /// </summary>
        protected virtual int InfoViewsSpacing
        {
            get => 16;
        }

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(DefaultCardWidth, DefaultCardHeight);

            TitleLabel = LabelFactory.Create(transform, fontSize: 56, font: Fonts.Workouts.BarlowCondensed500);
            TitleLabel.name = "TitleLabel";
            TitleLabel.Color = Colors.Workouts.White;
            TitleLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            TitleLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            TitleLabel.Height = 56;

            DescriptionLabel = LabelFactory.Create(transform, fontSize: 18, font: Fonts.Workouts.Roboto400);
            DescriptionLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;
            DescriptionLabel.EnableWordWrapping = true;
            DescriptionLabel.name = "DescriptionLabel";
            DescriptionLabel.Color = Colors.Workouts.Light;
            DescriptionLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            DescriptionLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            DescriptionLabel.Left = Inset;
            // The label is sized with TrimSize(560) while holding three lines of placeholder text,
            // so its box fits three lines; longer text set later is truncated.
            DescriptionLabel.Text = "Mg\nMg\nMg";
            DescriptionLabel.TrimSize(560);

        }

        protected void Set(string title, string description)
        {
            TitleLabel.Text = title.ToUpper();
            DescriptionLabel.Text = description;
            NeedsLayoutChildren = true;
        }


        #region Info views

        private readonly System.Collections.Generic.List<DetailInfoView> infoViews = new System.Collections.Generic.List<DetailInfoView>();

        /// <summary>
        /// Y position of the title; subclasses can change it before layout runs.
        /// </summary>
        protected float TextTopPosition = Inset;

        protected T AddInfoView<T>(string objectName) where T : DetailInfoView
        {
            infoViews.Add(UIRect.Create<T>(transform, objectName));
            // The cast holds because the view was just created as T.
            return (T) infoViews[infoViews.Count - 1];
        }

        #endregion


        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            TitleLabel.Position = new Vector2(Inset, TextTopPosition);
            TitleLabel.Width = Width - Inset - Inset;
            // The description is centered between the title bottom and the top of the info-view
            // row; with Height 416 and title bottom 104, the row top is 416 - 48 - 112 = 256 and
            // the center is 180.
            DescriptionLabel.CenterY = (TitleLabel.Bottom + Height - Inset - DetailInfoView.ViewHeight) * 0.5f;

            // Inactive views are skipped, so the remaining ones close up without gaps.
            var activeInfoViews = infoViews.Where(view => view.Active).ToList();
            for (var i = 0; i < activeInfoViews.Count; i++)
            {
                // With 190-pixel views and a spacing of 16, the left edges are 48, 254 and 460.
                activeInfoViews[i].Left = i == 0 ? Inset : activeInfoViews[i - 1].Right + InfoViewsSpacing;
                activeInfoViews[i].Bottom = Height - Inset;
            }
        }
    }
}
