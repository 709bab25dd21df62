/*
 * Shows a rounded view with an interval's value and unit, a slash, and a duration in one row, in
 * white text by default. Callers set the texts, then call SetPreferredSize to trim the variable
 * labels and compute the width. LayoutChildren places the labels left to right with the same gaps,
 * and FontColor recolors all four labels together.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart.DataLabels
{
    public class IntervalLabel : UIView
    {
        private const int DefaultHeight = 32;
        private const int Inset = 16;
        private const int ValueUnitSpace = 1;
        private const int SeparatorInset = 4;
        
        UILabel valueLabel;
        UILabel unitLabel;
        UILabel separatorLabel;
        UILabel durationLabel;

        Color fontColor;
        public Color FontColor
        {
            get => fontColor;
            set
            {
                if (value != fontColor)
                {
                    fontColor = value;
                    SetFontColor(fontColor);
                }
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(4);

            valueLabel = Create<UILabel>(transform);
            valueLabel.name = "valueLabel";
            valueLabel.FontSize = 16;
            valueLabel.Font = Fonts.Workouts.Roboto700;

            unitLabel = Create<UILabel>(transform);
            unitLabel.name = "unitLabel";
            unitLabel.FontSize = 14;
            unitLabel.Font = Fonts.Workouts.Roboto400;

            separatorLabel = Create<UILabel>(transform);
            separatorLabel.name = "separatorLabel";
            separatorLabel.Text = "/";
            separatorLabel.FontSize = 16;
            separatorLabel.Font = Fonts.Workouts.Roboto700;
            separatorLabel.TrimSize();

            durationLabel = Create<UILabel>(transform);
            durationLabel.name = "durationLabel";
            durationLabel.FontSize = 16;
            durationLabel.Font = Fonts.Workouts.Roboto700;

            // The backing field is assigned directly and applied, so the four labels start white
            // regardless of the setter's change check.
            fontColor = Colors.Workouts.White;
            SetFontColor(fontColor);
        }

        /// <summary>
        /// The text setters do not resize anything; call SetPreferredSize after changing any of
        /// them.
        /// </summary>
        public void SetValue(string text)
        {
            valueLabel.Text = text;
        }

        public void SetUnit(string text)
        {
            unitLabel.Text = text;
        }

        public void SetDuration(string text)
        {
            durationLabel.Text = text;
        }

        public void SetPreferredSize()
        {
            // The separator is not trimmed again because its text is fixed in Initialize.
            valueLabel.TrimSize();
            unitLabel.TrimSize();
            durationLabel.TrimSize();

            // Example: widths of value 30, unit 10, slash 5 and duration 40 give
            // 16+30+1+10+4+5+4+40+16 = 126 pixels.
            float width = 0;
            width += Inset;
            width += valueLabel.Width + ValueUnitSpace + unitLabel.Width;
            width += SeparatorInset + separatorLabel.Width + SeparatorInset;
            width += durationLabel.Width;
            width += Inset;
            
            // The height stays 32. The labels move only in the flagged layout pass.
            Size = new Vector2(width, DefaultHeight);
            NeedsLayoutChildren = true;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The labels share one vertical center, and each Left chains from the previous Right
            // using the gaps the width sum used.
            var parentCenterY = Height / 2;

            valueLabel.Left = Inset;
            valueLabel.CenterY = parentCenterY;
            
            unitLabel.Left = valueLabel.Right + ValueUnitSpace;
            unitLabel.CenterY = parentCenterY;
            
            separatorLabel.Left = unitLabel.Right + SeparatorInset;
            separatorLabel.CenterY = parentCenterY;
            
            durationLabel.Left = separatorLabel.Right + SeparatorInset;
            durationLabel.CenterY = parentCenterY;
        }

        void SetFontColor(Color color)
        {
            valueLabel.Color = color;
            unitLabel.Color = color;
            separatorLabel.Color = color;
            durationLabel.Color = color;
        }
    }
}
