/*
 * Base for dashboard tile detail pages: a rounded background image, a small icon title, a main
 * title sized for two lines, and a row of icon stats along the bottom. Initialize creates these
 * shared parts and starts the page inactive; leaf classes do the rest of the layout. Subclasses
 * add stats through AddStat, and each LayoutChildren pass positions them in the order they were
 * added.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Dashboard.DashboardTile
{
    public class TilePageDetailView : TilePageView
    {
        protected const float MarginLeft = 64;

        /// <summary>
        /// Stats are laid out left to right in the order AddStat added them.
        /// </summary>
        private readonly List<UIImageLabel> stats = new List<UIImageLabel>();

        private const string PlaceholderPath = "Images/RoutePlaceholder";

        protected UIImageLabel SmallTitleLabel;

        protected UILabel MainTitleLabel;

        protected UICachedRawImageView BackgroundImageView;

        protected override void Initialize()
        {
            base.Initialize();

            MaskChildren = true;
            Active = false;

            BackgroundImageView = UIRect.Create<UICachedRawImageView>(transform, nameof(BackgroundImageView));
            BackgroundImageView.SetCornerRadius(16);
            // Tints the image to 70% grey.
            BackgroundImageView.Color = new Color(0.7f, 0.7f, 0.7f);

            SmallTitleLabel = ImageLabelFactory.Create(transform, fontSize: 19);
            SmallTitleLabel.name = nameof(SmallTitleLabel);
            SmallTitleLabel.Label.Color = SmallTitleLabel.Image.Color = Colors.White80;
            SmallTitleLabel.Label.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            SmallTitleLabel.Label.VerticalAlignment = TMPro.VerticalAlignmentOptions.Bottom;
            SmallTitleLabel.HorizontalAlignment = HorizontalAlignment.Left;
            SmallTitleLabel.Height = SmallTitleLabel.Label.Height = 24;

            MainTitleLabel = LabelFactory.Create(transform, fontSize: 25);
            MainTitleLabel.name = nameof(MainTitleLabel);
            MainTitleLabel.FontSizeMin = 14; // Keep it in sync with `Scaling Min` property of `Font Size` property of `TextMeshPro` component, otherwise text can do unexpected things...
            MainTitleLabel.Color = Colors.White;
            MainTitleLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            MainTitleLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Geometry;
            MainTitleLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;
            MainTitleLabel.TextComponent.lineSpacing = -10;
            // Two lines of tall and descending glyphs at width 200 let TrimHeight give the label a
            // fixed two-line height.
            MainTitleLabel.Text = "Hg\nHg";
            MainTitleLabel.Width = 200;
            MainTitleLabel.TrimHeight();

            // The rest of the layout is performed on leaf classes only
        }

        protected virtual void StatsLayout(float bottom)
        {
            // With MarginLeft 64, the first stat starts at 61, and each next one starts 16 units
            // after the previous one's right edge. All stats share the same bottom.
            for (var i = 0; i < stats.Count; ++i)
            {
                stats[i].Left = i > 0 ? stats[i - 1].Right + 16 : MarginLeft - 3;
                stats[i].Bottom = bottom;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            BackgroundImageView.Size = Size;

            // Both titles span the width minus both margins; a 600-wide page gives 600 - 128 =
            // 472.
            MainTitleLabel.Width = SmallTitleLabel.Width = SmallTitleLabel.Label.Width = Width - (MarginLeft * 2);
            MainTitleLabel.Left = SmallTitleLabel.Left = MarginLeft;

            // Small and main title labels are vertically centered together
            SmallTitleLabel.Top = (Height - SmallTitleLabel.Height - MainTitleLabel.Height) * 0.5f;
            // Example: Height 300, small title 24 and main title 60 give a small title top of
            // (300-24-60)/2 = 108 and a main title top of 132.
            MainTitleLabel.Top = SmallTitleLabel.Bottom;

            // Stats get a bottom value of Height - 24.
            StatsLayout(Height - 24);
        }

        public void SetBackgroundImageUrl(string url, bool showPlaceholder = false)
        {
            // The image is visible when there is a URL or a placeholder is requested; a URL takes
            // precedence over the placeholder.
            BackgroundImageView.Active = !string.IsNullOrEmpty(url) || showPlaceholder;

            if (!string.IsNullOrEmpty(url))
            {
                BackgroundImageView.Url = url;
            }
            else if (showPlaceholder)
            {
                BackgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);
            }
        }

        protected UIImageLabel AddStat(string iconPath, float iconHeight = 17)
        {
            // Starts with "-" as text and is named by its index; the first stat added is stat_0.
            var stat = CreateIconLabel("-", iconPath, $"stat_{stats.Count}", iconHeight, Colors.White);
            stat.Parent = transform;

            stats.Add(stat);

            NeedsLayoutChildren = true;

            return stat;
        }

        protected UIImageLabel CreateIconLabel(string text, string iconPath, string objectName, float iconHeight, Color color)
        {
            var stat = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(iconPath));
            stat.name = objectName;
            stat.Label.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            stat.Label.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            stat.Image.Height = iconHeight;
            // Keeps the icon's native aspect ratio; a 34x17 native sprite at height 17 gets width
            // 34.
            stat.Image.Width = iconHeight / stat.Image.NativeSize.y * stat.Image.NativeSize.x;
            stat.Image.TrimSize();
            stat.Image.Color = color;
            stat.Label.Color = color;
            stat.Space = 5;
            stat.Text = text;
            stat.TrimSize();

            return stat;
        }
    }
}
