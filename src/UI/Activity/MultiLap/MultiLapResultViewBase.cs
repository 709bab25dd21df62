/*
 * Card that shows the best and average lap times of a multi-lap ride. Initialize builds the title
 * and two caption/value pairs, best in yellow on the left and average in white on the right. Set
 * formats both times and flags a relayout. LayoutChildren places the title at the top and the two
 * pairs along the bottom. ViewHeight lets subclasses such as MultiLapResultViewMobile change the
 * card height.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.UI.Training.MultiLap;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Activity.MultiLap
{
    public class MultiLapResultViewBase : UIView
    {
        protected UILabel titleLabel;
        protected UILabel bestLapLabel;
        protected UILabel bestLapValue;
        protected UILabel averageLapLabel;
        protected UILabel averageLapValue;

        /// <summary>
        /// Read once by Initialize when Size is set; subclasses override it to change the height
        /// and keep the 214 width.
        /// </summary>
        protected virtual int ViewHeight { get; } = 186;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(214, ViewHeight);
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            titleLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            titleLabel.Color = Colors.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Text = I18n.Other.Get("multiLapPerformanceLabel");

            bestLapValue = LabelFactory.Create(transform, 25, Fonts.WorkSansBold);
            bestLapValue.Color = Colors.Yellow;
            bestLapValue.Alignment = TextAnchor.MiddleLeft;

            bestLapLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            bestLapLabel.Alignment = TextAnchor.MiddleLeft;
            bestLapLabel.Color = Colors.Yellow;
            bestLapLabel.Text = I18n.Other.Get("myBestLapLabel");

            averageLapValue = LabelFactory.Create(transform, 25, Fonts.WorkSansBold);
            averageLapValue.Color = Colors.White;
            averageLapValue.Alignment = TextAnchor.MiddleRight;

            averageLapLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            averageLapLabel.Alignment = TextAnchor.MiddleRight;
            averageLapLabel.Color = Colors.White;
            averageLapLabel.Text = I18n.Other.Get("myAverageLapLabel");
        }

        public void Set(double bestLap, double averageLap)
        {
            // Both times use TimeFormat.Style3, the same style the live-segment rows use for
            // elapsed time.
            bestLapValue.Text = TimeFormatter.Format(bestLap, TimeFormat.Style3);
            averageLapValue.Text = TimeFormatter.Format(averageLap, TimeFormat.Style3);

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title may use the full width less the two 15 margins.
            titleLabel.TrimSize(Width - 30);
            titleLabel.Layout(0, 0, 0, 0, 15, 20, 0, 0);

            // Each caption is capped at half the card width minus the 15 margin, so the two
            // columns stay apart; the values are trimmed to their full text.
            bestLapLabel.TrimSize(Width / 2f - 15);
            bestLapLabel.Layout(0, 1, 0, 1, 15, 0, 0, 62);

            bestLapValue.TrimSize();
            bestLapValue.Layout(0, 1, 0, 1, 15, 0, 0, 20);

            averageLapLabel.TrimSize(Width / 2f - 15);
            averageLapLabel.Layout(1, 1, 1, 1, 0, 0, 15, 62);

            averageLapValue.TrimSize();
            averageLapValue.Layout(1, 1, 1, 1, 0, 0, 15, 20);
        }
    }
}
