/*
 * Draws a vertical axis made only of right-aligned labels, with no line or ticks. TrimWidth
 * shrinks the view to its widest label, or to 0 when there are none. LayoutChildren stacks the
 * labels by their positions.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart.Axes
{
    public class AxisY : Axis
    {
        
        public void TrimWidth()
        {
            Width = GetTrimmedWidth();
        }
        
        protected override void AddLabel(string text, float position)
        {
            var label = CreateLabel(text);
            // Right alignment, together with setting Right to Width in the layout, keeps the label
            // ends flush with the axis edge.
            label.Alignment = TextAnchor.MiddleRight;
            labels.Add(label);

            positions.Add(position);
        }

        protected override void ClearLabels()
        {
            foreach (var label in labels)
            {
                Destroy(label.gameObject);
            }
            labels.Clear();

            positions.Clear();
        }
        
        float GetTrimmedWidth()
        {
            float width = 0;
            foreach (var label in labels)
            {
                if (label.Width > width) width = label.Width;
            }
            return width;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            for (int i = 0; i < labels.Count; i++)
            {
                var percent = positions[i];
                
                var label = labels[i];
                label.Right = Width;
                // The position is flipped, so 0 lands at the bottom and 1 at the top. Example:
                // Height 200 and position 0.25 give CenterY 150.
                label.CenterY = Height * (1 - percent);
            }
        }
    }
}
