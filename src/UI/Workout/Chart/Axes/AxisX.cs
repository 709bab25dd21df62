/*
 * Draws a horizontal axis: a full-width line at the top, and for each label a short tick hanging
 * below the line with the label under it. The tick and its label are both centered at the label's
 * fraction of the width. TrimHeight sizes the view to fit this stack, and LayoutChildren places
 * everything after SetLabels flags it.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart.Axes
{
    public class AxisX : Axis
    {
        protected const int TickLabelSpace = 16;
        
        protected override void Initialize()
        {
            base.Initialize();

            line = Create<UIView>(transform, "line");
            line.BackgroundColor = AxisColor;
            line.Height = LineThickness;
        }

        public void TrimHeight()
        {
            Height = GetTrimmedHeight();
        }

        protected override void AddLabel(string text, float position)
        {
            var label = CreateLabel(text);
            label.Alignment = TextAnchor.MiddleCenter;
            labels.Add(label);
            
            var tick = CreateTick();
            ticks.Add(tick);
            
            positions.Add(position);
        }

        /// <summary>
        /// The label, tick and position lists are all cleared, so the three lists stay
        /// index-aligned for LayoutChildren.
        /// </summary>
        protected override void ClearLabels()
        {
            foreach (var label in labels)
            {
                Destroy(label.gameObject);
            }
            labels.Clear();

            foreach (var tick in ticks)
            {
                Destroy(tick.gameObject);
            }
            ticks.Clear();

            positions.Clear();
        }

        UIView CreateTick()
        {
            var view = Create<UIView>(transform);
            view.BackgroundColor = AxisColor;
            view.Size = new Vector2(TickThickness, TickLenght);
            return view;
        }

        float GetTrimmedHeight()
        {
            // With labels the height is 1.33 + 10.67 + 16 + 24 = 52; without labels it is just the
            // line thickness.
            float height = LineThickness;
            if (HasLabels())
            {
                height += TickLenght;
                height += TickLabelSpace;
                height += LabelHeight;
            }
            
            return height;
        }

        bool HasLabels()
        {
            return labels.Count > 0;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            line.Width = Width;
            line.Position = new Vector2(0, 0);
            
            for (int i = 0; i < labels.Count; i++)
            {
                var percent = positions[i];
                
                var tick = ticks[i];
                tick.Top = line.Bottom;
                // Example: with Width 300, position 0.5 centers the tick at 150. At position 0 the
                // tick's left edge would be -0.715, so it is clamped to 0 to keep the tick inside
                // the axis.
                tick.CenterX = Width * percent;
                if (tick.Left < 0) tick.Left = 0;
                if (tick.Right > Width) tick.Right = Width;
                
                var label = labels[i];
                label.Top = tick.Bottom + TickLabelSpace;
                label.CenterX = Width * percent;
                // Labels are clamped the same way, so labels at the edges shift inward instead of
                // staying centered on their ticks.
                if (label.Left < 0) label.Left = 0;
                if (label.Right > Width) label.Right = Width;
            }
        }
    }
}
