/*
 * Draws one statistic tile: a rounded translucent card with a background sprite, a title, a large
 * main value, an optional units badge, and an optional secondary value with small titles over both
 * values. Initialize builds the children once. Set fills them in and turns the optional parts on
 * or off, so the same tile can be refilled with different content. LayoutChildren sizes everything
 * from the cell size of a GridLayoutGroup above it, so the tile only lays out correctly as a grid
 * child.
 */
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.UI;

namespace Sydenor.UI.Training.Statistics
{
    public class StatisticView : UIView
    {
        // Constants

        private static readonly Vector2 normalBadgeSize = new Vector2(24, 24);
        private static readonly Vector2 wideBadgeSize = new Vector2(45, 24);

        public enum BadgeSize
        {
            Normal,
            Wide
        }

        // Fields

        UIView background;
        UIImage valueBackground;

        UIView badge;
        UILabel badgeLabel;
        UILabel titleLabel;
        UILabel mainValueLabel;
        UILabel secondaryValueLabel;
        UILabel mainValueTitleLabel;
        UILabel secondaryValueTitleLabel;

        // Life Cycle

        protected override void Initialize()
        {
            base.Initialize();

            background = UIRect.Create<UIView>(transform);
            background.BackgroundColor = Colors.Black70;
            background.SetCornerRadius(16);

            // The sprite image is a child of the card, and LayoutChildren centres it there.
            valueBackground = UIRect.Create<UIImage>(background.transform);

            // The badge hangs off the tile itself rather than the card, so its Layout call anchors
            // it to the tile's own rectangle.
            badge = UIRect.Create<UIView>(transform);
            badge.Size = normalBadgeSize;
            badge.SetCornerRadius(12);
            badge.BackgroundColor = Colors.White10;

            badgeLabel = LabelFactory.Create(badge.transform, 12, Fonts.WorkSansBlack);
            // Word wrapping is off so that the units text stays on one line inside the small
            // badge.
            badgeLabel.EnableWordWrapping = false;
            badgeLabel.Color = Colors.Gray;

            titleLabel = LabelFactory.Create(background.transform, 16, Fonts.WorkSansBold);
            titleLabel.Color = Colors.White;

             mainValueTitleLabel = LabelFactory.Create(background.transform, 12, Fonts.WorkSansBlack);
             mainValueTitleLabel.Color = Colors.White50;

            mainValueLabel = LabelFactory.Create(background.transform, 34, Fonts.DriveMonoExtraBold);
            mainValueLabel.Color = Colors.White;

             secondaryValueTitleLabel = LabelFactory.Create(background.transform, 12, Fonts.WorkSansBlack);
             secondaryValueTitleLabel.Color = Colors.White50;

            secondaryValueLabel = LabelFactory.Create(background.transform, 16, Fonts.DriveMonoExtraBold);
            secondaryValueLabel.Color = Colors.White;
        }

        /// <summary>
        /// Only title, main value and units are required. The main value's title is shown only when
        /// a secondary value is given. If secondaryValue is null or empty, mainValueTitle and
        /// secondaryValueTitle are ignored.
        /// </summary>
        public void Set(string backgroundImage, string title, string mainValue, string units, BadgeSize badgeSize = BadgeSize.Normal, string secondaryValue = null, string mainValueTitle = null, string secondaryValueTitle = null)
        {
            // Unity's Resources.Load returns null when no sprite exists at that path.
            valueBackground.Sprite = Resources.Load<Sprite>(backgroundImage);

            titleLabel.Text = title;
            mainValueLabel.Text = mainValue;
            // The text is assigned even when the badge is about to be hidden, so the label holds
            // the latest value either way.
            badgeLabel.Text = units;

            // The badge is switched off when there are no units and back on when there are.
            if (string.IsNullOrEmpty(units))
            {
                badge.Active = false;
            }
            else
            {
                badge.Active = true;
                // The size is reapplied on every call, because a tile reused with a different
                // BadgeSize must not keep the previous size.
                badge.Size = badgeSize == BadgeSize.Normal ? normalBadgeSize : wideBadgeSize;
            }

            // The same applies here: the secondary labels are deactivated without a secondary
            // value and reactivated when one is provided.
            if (string.IsNullOrEmpty(secondaryValue))
            {
                mainValueTitleLabel.Active = false;
                secondaryValueLabel.Active = false;
                secondaryValueTitleLabel.Active = false;
            }
            else
            {
                mainValueTitleLabel.Active = true;
                secondaryValueLabel.Active = true;
                secondaryValueTitleLabel.Active = true;
                mainValueTitleLabel.Text = mainValueTitle;
                secondaryValueLabel.Text = secondaryValue;
                secondaryValueTitleLabel.Text = secondaryValueTitle;
            }

            NeedsLayoutChildren = true;
        }

        // Layout

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // GetComponentInParent also checks this object, then its ancestors. A GridLayoutGroup
            // must be found there, since its cell size drives every size below.
            GridLayoutGroup grid = GetComponentInParent<GridLayoutGroup>();
            // With the desktop cell of 139×132, scale = 5.56 and the card becomes 133.44×126.44.
            // With the mobile cell of 167×156, scale = 6.68 and the card becomes 160.32×149.32.
            float scale = grid.cellSize.x / 25f; // Effectively adjusts this view's sizes for Desktop and Mobile

            background.Size = new Vector2(grid.cellSize.x - scale, grid.cellSize.y - scale);
            valueBackground.Size = new Vector2(72, 60);
            titleLabel.Size = new Vector2(background.Width, 20);
            mainValueTitleLabel.Size = new Vector2(background.Width, 15);
            mainValueLabel.Size = new Vector2(background.Width, 35);
            secondaryValueTitleLabel.Size = new Vector2(background.Width, 15);
            secondaryValueLabel.Size = new Vector2(background.Width, 17);

            background.Layout(0f, 1f, 0f, 1f, 0, 0, 0, 0);
            valueBackground.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            badge.Layout(1, 0, 1, 0, 0, 0, 0, 0);
            badgeLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            // The badge label is sized after layout so that it fills the badge, whichever of the
            // two badge sizes is in use.
            badgeLabel.Size = badge.Size;

            // The vertical offsets are fractions of the card height, so the text keeps its
            // proportions on both cell sizes. For example, a 126.44 high card puts the title at
            // about 11.9.
            titleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, background.Height * 0.094f, 0, 0);
            mainValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, background.Height * 0.02755f, 0, 0);
            secondaryValueLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, background.Height * 0.78740f, 0, 0);
            mainValueTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, background.Height * 0.26378f, 0, 0);
            secondaryValueTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, background.Height * 0.66f, 0, 0);
        }
    }
}
