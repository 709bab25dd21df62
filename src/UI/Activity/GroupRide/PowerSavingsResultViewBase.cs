/*
 * Builds a rounded dark card that shows a title, an average power and a power-savings percentage.
 * Initialize creates the five labels and fills the two fixed captions from I18n. Set writes the
 * title and both values and asks for a relayout. LayoutChildren then sizes and places the labels:
 * the title at the top, the average-power pair on the left and the savings pair on the right.
 * Subclasses can change the card height by overriding ViewHeight.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.Utils;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Activity.GroupRide
{
    public class PowerSavingsResultViewBase : UIView
    {
        protected UILabel titleLabel;
        protected UILabel averagePowerValueLabel;
        protected UILabel averagePowerLabel;
        protected UILabel powerSavingsValueLabel;
        protected UILabel powerSavingsLabel;

        /// <summary>
        /// Card height in UI units, read once by Initialize when Size is set; an override changes
        /// the height and keeps the 214 width.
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

            averagePowerValueLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            averagePowerValueLabel.Color = Colors.Yellow;
            averagePowerValueLabel.Alignment = TextAnchor.MiddleLeft;

            averagePowerLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            averagePowerLabel.Color = Colors.Yellow;
            averagePowerLabel.Alignment = TextAnchor.MiddleLeft;
            averagePowerLabel.Text = I18n.Other.Get("groupRideAveragePowerLabel");

            powerSavingsValueLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            powerSavingsValueLabel.Color = Colors.White;
            powerSavingsValueLabel.Alignment = TextAnchor.MiddleRight;

            powerSavingsLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            powerSavingsLabel.Color = Colors.White;
            powerSavingsLabel.Alignment = TextAnchor.MiddleRight;
            powerSavingsLabel.Text = I18n.Other.Get("groupRidePowerSavingsLabel");
        }
        
        /// <summary>
        /// Must run after Initialize, because it writes into the labels that Initialize creates.
        /// </summary>
        public void Set(string title, double averagePower, double totalPowerSavings)
        {
            titleLabel.Text = title;
            averagePowerValueLabel.Text = Units.FormatPower(averagePower);
            // totalPowerSavings is read as a fraction. For example, 0.123 becomes 12.3, and
            // Math.Round turns it into 12, shown as "12 %". A value exactly at .5 rounds to the
            // even neighbour.
            powerSavingsValueLabel.Text = $"{Math.Round(totalPowerSavings * 100)} %";

            // New text changes the label sizes, so layout is only flagged here, and LayoutChildren
            // trims each label to its new text.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.TrimSize(Width - 30);
            titleLabel.Layout(0, 0, 0, 0, 15, 20, 0, 0);

            // Each caption is capped at half the card width minus the 15 margin, so the left and
            // right columns stay in their own halves; the value labels are trimmed to their full
            // text.
            averagePowerLabel.TrimSize(Width / 2f - 15);
            averagePowerLabel.Layout(0, 1, 0, 1, 15, 0, 0, 62);

            averagePowerValueLabel.TrimSize();
            averagePowerValueLabel.Layout(0, 1, 0, 1, 15, 0, 0, 20);

            powerSavingsLabel.TrimSize(Width / 2f - 15);
            powerSavingsLabel.Layout(1, 1, 1, 1, 0, 0, 15, 62);

            powerSavingsValueLabel.TrimSize();
            powerSavingsValueLabel.Layout(1, 1, 1, 1, 0, 0, 15, 20);
        }
    }
}
