/*
 * Shows a rounded white pill with one row of text: a time, a dash, an effort value and unit, a
 * slash, then an interval value and unit. Callers set the texts through the Set methods, then call
 * SetPreferredSize. That method trims each variable label and sizes the pill from their widths
 * plus fixed gaps. LayoutChildren then places the labels left to right with the same gaps, so the
 * computed width and the layout agree. FontColor recolors all seven labels at once.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart.DataLabels
{
    public class EffortLabel : UIView
    {
        /// <summary>
        /// Spacing in pixels: Inset pads both ends, SeparatorInset sits on each side of a
        /// separator, and ValueUnitSpace sits between a value and its unit.
        /// </summary>
        private const int DefaultHeight = 32;
        private const int Inset = 16;
        private const int ValueUnitSpace = 1;
        private const int SeparatorInset = 4;
        
        /// <summary>
        /// The seven labels are laid out along the row in the order they are declared.
        /// </summary>
        UILabel timeLabel;
        UILabel timeSeparatorLabel;
        UILabel effortValueLabel;
        UILabel effortUnitLabel;
        UILabel effortSeparatorLabel;
        UILabel intervalValueLabel;
        UILabel intervalUnitLabel;

        Color fontColor;
        public Color FontColor
        {
            get => fontColor;
            set
            {
                // Relabeling runs only when the color actually changes.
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

            BackgroundColor = Colors.Workouts.White;
            SetCornerRadius(4);

            timeLabel = Create<UILabel>(transform);
            timeLabel.name = "timeLabel";
            timeLabel.FontSize = 16;
            timeLabel.Font = Fonts.Workouts.Roboto400;

            timeSeparatorLabel = Create<UILabel>(transform);
            timeSeparatorLabel.name = "timeSeparatorLabel";
            timeSeparatorLabel.Text = "-";
            timeSeparatorLabel.FontSize = 16;
            timeSeparatorLabel.Font = Fonts.Workouts.Roboto400;
            // Separator texts never change, so the separators are trimmed once here and never
            // again in SetPreferredSize.
            timeSeparatorLabel.TrimSize();

            effortValueLabel = Create<UILabel>(transform);
            effortValueLabel.name = "effortValueLabel";
            effortValueLabel.FontSize = 16;
            effortValueLabel.Font = Fonts.Workouts.Roboto700;

            effortUnitLabel = Create<UILabel>(transform);
            effortUnitLabel.name = "effortUnitLabel";
            effortUnitLabel.FontSize = 14;
            effortUnitLabel.Font = Fonts.Workouts.Roboto400;
            
            effortSeparatorLabel = Create<UILabel>(transform);
            effortSeparatorLabel.name = "effortSeparatorLabel";
            effortSeparatorLabel.Text = "/";
            effortSeparatorLabel.FontSize = 16;
            effortSeparatorLabel.Font = Fonts.Workouts.Roboto700;
            effortSeparatorLabel.TrimSize();

            intervalValueLabel = Create<UILabel>(transform);
            intervalValueLabel.name = "intervalValueLabel";
            intervalValueLabel.FontSize = 16;
            intervalValueLabel.Font = Fonts.Workouts.Roboto700;

            intervalUnitLabel = Create<UILabel>(transform);
            intervalUnitLabel.name = "intervalUnitLabel";
            intervalUnitLabel.FontSize = 14;
            intervalUnitLabel.Font = Fonts.Workouts.Roboto400;
            
            // The backing field is assigned directly and applied, so every label starts black
            // without going through the setter's change check.
            fontColor = Colors.Workouts.Black;
            SetFontColor(fontColor);
        }

        /// <summary>
        /// These setters only change text; the pill keeps its old size and layout until
        /// SetPreferredSize is called.
        /// </summary>
        public void SetTime(string text)
        {
            timeLabel.Text = text;
        }

        public void SetEffortValue(string text)
        {
            effortValueLabel.Text = text;
        }

        public void SetEffortUnit(string text)
        {
            effortUnitLabel.Text = text;
        }

        public void SetIntervalValue(string text)
        {
            intervalValueLabel.Text = text;
        }

        public void SetIntervalUnit(string text)
        {
            intervalUnitLabel.Text = text;
        }
        
        public void SetPreferredSize()
        {
            // Trim size
            timeLabel.TrimSize();
            effortValueLabel.TrimSize();
            effortUnitLabel.TrimSize();
            intervalValueLabel.TrimSize();
            intervalUnitLabel.TrimSize();

            // Calc sizes
            float width = 0;
            // Example: widths of time 40, dash 6, effort value 20, unit 10, slash 5, interval
            // value 30 and unit 10 give 16+40+4+6+4+20+1+10+4+5+4+30+1+10+16 = 171.
            width += Inset;
            width += timeLabel.Width;
            width += SeparatorInset + timeSeparatorLabel.Width + SeparatorInset;
            width += effortValueLabel.Width + ValueUnitSpace + effortUnitLabel.Width;
            width += SeparatorInset + effortSeparatorLabel.Width + SeparatorInset;
            width += intervalValueLabel.Width + ValueUnitSpace + intervalUnitLabel.Width;
            width += Inset;
            
            // The height stays 32 whatever the text, and the layout pass is flagged so the labels
            // move to their new spots.
            Size = new Vector2(width, DefaultHeight);
            NeedsLayoutChildren = true;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Every label is centered vertically on the pill, and each Left is the previous
            // label's Right plus the same gap used in the width sum.
            var parentCenterY = Height / 2;

            timeLabel.Left = Inset;
            timeLabel.CenterY = parentCenterY;

            timeSeparatorLabel.Left = timeLabel.Right + SeparatorInset;
            timeSeparatorLabel.CenterY = parentCenterY;
            
            effortValueLabel.Left = timeSeparatorLabel.Right + SeparatorInset;
            effortValueLabel.CenterY = parentCenterY;
            
            effortUnitLabel.Left = effortValueLabel.Right + ValueUnitSpace;
            effortUnitLabel.CenterY = parentCenterY;
            
            effortSeparatorLabel.Left = effortUnitLabel.Right + SeparatorInset;
            effortSeparatorLabel.CenterY = parentCenterY;
            
            intervalValueLabel.Left = effortSeparatorLabel.Right + SeparatorInset;
            intervalValueLabel.CenterY = parentCenterY;
            
            intervalUnitLabel.Left = intervalValueLabel.Right + ValueUnitSpace;
            intervalUnitLabel.CenterY = parentCenterY;
        }

        /// <summary>
        /// Covers all seven labels, including both separators.
        /// </summary>
        void SetFontColor(Color color)
        {
            timeLabel.Color = color;
            timeSeparatorLabel.Color = color;
            effortValueLabel.Color = color;
            effortUnitLabel.Color = color;
            effortSeparatorLabel.Color = color;
            intervalValueLabel.Color = color;
            intervalUnitLabel.Color = color;
        }
    }
}
