/*
 * An abstract detail tile that stacks a title label at the top, a content view in the middle and a
 * footnote label at the bottom. T is the value SetContent receives and X is the content's view
 * type. The subclass creates X once in Initialize through CreateContentView. All three parts share
 * a content width of the tile width minus 48, so each side has a 24 inset. A label's font
 * auto-sizes only when its trimmed text is wider than that width.
 */
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common.Cards;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public abstract class WorkoutDetailInfoView<T, X> : DetailInfoView where X : UIRect
    {
        private const int DefaultContentHeight = 24;
        private const float InsetVertical = 16f;
        private const float InsetHorizontal = 24f;
        protected const float MinTextSize = 8f;

        private UILabel titleLabel;
        private UILabel footnoteLabel;

        protected X content;

        public abstract void SetContent(T content);

        protected abstract X CreateContentView();

        protected float ContentWidth => Width - 48;

        /// <summary>
        /// Subclasses override this to give the content a different height; the label tile uses 30.
        /// </summary>
        protected virtual int ContentHeight => DefaultContentHeight;

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Color = Colors.Workouts.Light;
            titleLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            titleLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            titleLabel.EnableWordWrapping = false;
            titleLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;
            titleLabel.FontSizeMin = 8;
            // The maximum is the starting size, so auto-sizing can only shrink the text, down to
            // 8.
            titleLabel.FontSizeMax = titleLabel.FontSize;

            footnoteLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            footnoteLabel.name = nameof(footnoteLabel);
            footnoteLabel.Color = Colors.Workouts.Light;
            footnoteLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            footnoteLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Bottom;
            footnoteLabel.EnableWordWrapping = false;
            footnoteLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;
            footnoteLabel.FontSizeMin = 8;
            footnoteLabel.FontSizeMax = titleLabel.FontSize;

            // Subclasses build the content before any SetContent call can reach it.
            content = CreateContentView();
            content.name = nameof(content);
        }

        public void SetTitles(string title, string footnote)
        {
            titleLabel.Text = title;
            // Trimming to the text gives each label its natural width, which LayoutChildren
            // compares against ContentWidth to decide on auto-sizing.
            titleLabel.TrimSize();

            footnoteLabel.Text = footnote;
            footnoteLabel.TrimSize();

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Left = ContentWidth;
            titleLabel.Position = new Vector2(InsetHorizontal, InsetVertical);
            // Auto-sizing is enabled only when the text overflows, and the label is then clamped
            // to the content width.
            titleLabel.EnableAutoSizing = titleLabel.Width > ContentWidth;
            titleLabel.Width = ContentWidth;

            content.Size = new Vector2(ContentWidth, ContentHeight);
            content.Left = InsetHorizontal;
            // The content's vertical centre sits at y 60, between the title at y 16 and the
            // footnote, whose bottom is 16 above the tile's bottom.
            content.CenterY = 60;

            footnoteLabel.Left = InsetHorizontal;
            footnoteLabel.Bottom = Height - InsetVertical;
            footnoteLabel.EnableAutoSizing = footnoteLabel.Width > ContentWidth;
            footnoteLabel.Width = ContentWidth;
        }
    }
}
