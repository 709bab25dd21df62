/*
 * Base for the chart axes. It holds the axis line, the tick views, the labels and a parallel list
 * of fractional positions. AxisX and AxisY add, clear and place these. SetLabels rebuilds the
 * whole set from the texts and positions and flags a layout pass.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart.Axes
{
    public abstract class Axis : UIRect
    {
        protected const float LineThickness = 1.33f;
        protected const float TickThickness = 1.43f;
        protected const float TickLenght = 10.67f;
        protected const int LabelHeight = 24;
        
        protected Color AxisColor => Colors.Workouts.White40;
        protected Color LabelColor => Colors.Workouts.White56;

        protected UIView line;

        protected readonly List<UIView> ticks = new List<UIView>();
        protected readonly List<UILabel> labels = new List<UILabel>();
        /// <summary>
        /// Entry i is the fraction of the axis length for labels[i]. SetLabels reads positions[i]
        /// for each label, so positions must be at least as long as labels.
        /// </summary>
        protected readonly List<float> positions = new List<float>();

        public void SetLabels(List<string> labels, List<float> positions)
        {
            ClearLabels();

            for (int i = 0; i < labels.Count; i++)
            {
                AddLabel(labels[i], positions[i]);
            }

            NeedsLayoutChildren = true;
        }
        
        protected UILabel CreateLabel(string text)
        {
            var label = Create<UILabel>(transform);
            label.Text = text;
            label.Color = LabelColor;
            label.Alignment = TextAnchor.MiddleCenter;
            label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            label.FontSize = 16;
            label.Font = Fonts.Workouts.Roboto400;
            // The width is trimmed to the text first, then the height is fixed, so every label
            // shares one row height.
            label.TrimSize();
            label.Height = LabelHeight;
            return label;
        }

        protected abstract void AddLabel(string text, float position);
        protected abstract void ClearLabels();
    }
}
