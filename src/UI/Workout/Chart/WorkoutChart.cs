/*
 * Interval chart that shows a label over the interval under the mouse. Each frame Update checks
 * whether the mouse moved, or is forced to after layout. If so, it maps the mouse into plot-local
 * pixels and asks the plot which interval lies there. The label's text and colors are rebuilt only
 * when that index changes; otherwise the label is just repositioned.
 */
using System;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Chart.DataLabels;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutChart : BaseWorkoutChart<WorkoutPlot>
    {
        private const int CapLabelSpace = 8;
        /// <summary>
        /// -1 means no interval is under the mouse and the label is hidden; any other value is the
        /// index whose text the label currently shows.
        /// </summary>
        private int intervalIndex = -1;

        private IntervalLabel intervalLabel;

        private Vector3 mousePosition;


        protected override void Initialize()
        {
            base.Initialize();
            intervalLabel = UIRect.Create<IntervalLabel>(transform);
            intervalLabel.name = "intervalLabel";
            intervalLabel.Hidden = true;
        }

        public void Generate(WorkoutData workout, float width, float height, Func<WorkoutIntervalData, float> valueFunc = null)
        {
            GenerateInternal(workout, width, height, valueFunc);
            // Raises the label above the grid and plot that GenerateInternal created.
            intervalLabel.SetAsLastSibling();
        }

        protected override void GeneratePlot(int width, int height)
        {
            plot.Generate(workout, width, height, valueFunc);
        }

        protected override void Update()
        {
            base.Update();
            UpdateIntervalLabel();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Forced because layout can move the plot while the mouse stays still.
            UpdateIntervalLabel(true);
        }

        private void UpdateIntervalLabel(bool force = false)
        {
            Vector3 newMousePosition = Input.mousePosition;
            if (!force && newMousePosition == mousePosition)
                return;
            mousePosition = newMousePosition;

            // get plot position on screen
            if (!plot.TryGetPositionOnScreen(out var plotOnScreen, out var screen))
            {
                intervalLabel.Hidden = true;
                intervalIndex = -1;
                return;
            }

            // convert mouse coordinates to screen coordinates (0..1)
            float screenX = mousePosition.x / Screen.width;
            // The mouse Y is measured from the screen bottom, so it is flipped to grow downward
            // like the UI; for example, y 200 on a 1000-pixel screen becomes 0.8.
            float screenY = 1 - mousePosition.y / Screen.height;

            // convert coordinates to local UI coordinates (pixel)
            float x = screenX * screen.Width - plotOnScreen.x;
            // The screen fractions are scaled to the UI screen size and shifted by the plot's
            // on-screen origin to get pixels inside the plot.
            float y = screenY * screen.Height - plotOnScreen.y;

            // find index on plot by coordinates and show interval label
            int index = plot.GetIntervalIndexAtPoint(x, y);
            UpdateIntervalLabel(index);
        }

        private void UpdateIntervalLabel(int index)
        {
            if (index == -1)
            {
                intervalLabel.Hidden = true;
                intervalIndex = -1;
                return;
            }

            // Same interval as before: the text is still valid, but the position may have changed.
            if (index == intervalIndex)
            {
                LayoutIntervalLabel(index);
                return;
            }
            intervalIndex = index;

            var interval = workout.Intervals[index];

            // format value
            float value = valueFunc(interval);
            // FormatParts returns the number text in parts[0] and the unit text in parts[1].
            string[] parts = WorkoutHelper.GetUnitFormatter(workout.Type).FormatParts(value);
            intervalLabel.SetValue(parts[0]);
            intervalLabel.SetUnit(parts[1]);

            // format duration
            string durationText = TimeFormatter.Format(interval.Duration, TimeFormat.Style16);
            intervalLabel.SetDuration(durationText);

            // set colors
            intervalLabel.BackgroundColor = plot.GetIntervalColor(index);
            intervalLabel.FontColor = plot.GetIntervalFontColor(index);

            // resize label
            intervalLabel.SetPreferredSize();
            intervalLabel.Hidden = false;

            // position label over interval on plot
            LayoutIntervalLabel(index);
        }

        private void LayoutIntervalLabel(int index)
        {
            if (index == -1)
                return;

            var rect = plot.GetIntervalBoundingBox(index);

            intervalLabel.CenterX = plot.Position.x + (rect.xMin + rect.xMax) / 2;
            // rect.yMin is the interval's top edge, so the label's bottom sits CapLabelSpace
            // pixels above the bar.
            intervalLabel.Bottom = plot.Position.y + rect.yMin - CapLabelSpace;
        }
    }
}
