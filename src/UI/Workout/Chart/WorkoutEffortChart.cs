/*
 * Chart that draws effort data over the intervals and shows a hover readout with three parts: a
 * round marker, a vertical line down to the plot bottom, and a label giving time, effort and
 * interval value. Generate stores effortData before GenerateInternal because GeneratePlot passes
 * it on to the plot. Each frame Update checks the mouse, or is forced to after layout. It converts
 * the cursor to plot-local pixels and hides the readout when the cursor is outside the plot or the
 * plot returns NaN. Otherwise it queries the plot for effort, curve height, color, time and
 * interval value.
 */
using System;
using PeldaRia.Maths;
using PeldaRia.UI;
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Chart.DataLabels;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutEffortChart : BaseWorkoutChart<WorkoutEffortPlot>
    {
        private WorkoutEffortPlotData effortData;

        private EffortLabel effortLabel;
        private UIView effortPoint;
        private UIView effortLine;

        private Vector3 mousePosition;

        protected override void Initialize()
        {
            base.Initialize();
            effortLabel = UIRect.Create<EffortLabel>(transform);
            effortLabel.name = "effortLabel";
            effortLabel.Hidden = true;

            effortPoint = UIRect.Create<UIView>(transform);
            effortPoint.name = "effortPoint";
            effortPoint.Size = new Vector2(24, 24);
            // A huge corner radius turns the 24x24 view into a circle, drawn with a 6-pixel white
            // ring.
            effortPoint.SetCornerRadius(float.MaxValue);
            effortPoint.BorderWidth = 6;
            effortPoint.BorderColor = Colors.Workouts.White;
            effortPoint.Hidden = true;

            effortLine = UIRect.Create<UIView>(transform);
            effortLine.name = "effortLine";
            effortLine.Width = 1;
            effortLine.BackgroundColor = Colors.Workouts.White;
            effortLine.Hidden = true;
        }

        public void Generate(WorkoutData workout, WorkoutEffortPlotData effortData, float width, float height, Func<WorkoutIntervalData, float> valueFunc = null)
        {
            // Must be set before GenerateInternal, which calls GeneratePlot, which reads this
            // field.
            this.effortData = effortData;

            GenerateInternal(workout, width, height, valueFunc);
            
            // Raised in this order so the label ends up topmost, with the marker above the line.
            effortLine.SetAsLastSibling();
            effortPoint.SetAsLastSibling();
            effortLabel.SetAsLastSibling();
        }

        protected override void GeneratePlot(int width, int height)
        {
            plot.Generate(workout, effortData, width, height, valueFunc);
        }

        protected override void Update()
        {
            base.Update();
            UpdateEffortLabel();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            UpdateEffortLabel(true);
        }

        private void UpdateEffortLabel(bool force = false)
        {
            Vector3 newMousePosition = Input.mousePosition;
            if (!force && newMousePosition == mousePosition)
                return;
            mousePosition = newMousePosition;

            // get self position on screen
            if (!TryGetPositionOnScreen(out var selfOnScreen, out var screen))
            {
                ShowEffortLabel(false);
                return;
            }

            // convert mouse coordinates to screen coordinates (0..1)
            float screenX = mousePosition.x / Screen.width;
            float screenY = 1 - mousePosition.y / Screen.height;

            // convert coordinates to local UI coordinates (pixel)
            float x = screenX * screen.Width - selfOnScreen.x;
            float y = screenY * screen.Height - selfOnScreen.y;

            // hide effort label if cursor out of the plot
            x -= plot.Left;
            y -= plot.Top;

            // The band between the plot bottom and the X axis bottom also counts as inside, so
            // hovering over the time labels keeps the readout; for example, a 300-pixel plot with
            // a 40-pixel band accepts y up to 340.
            float plotHeight = axisX != null ? axisX.Bottom - plot.Bottom : 0;
            bool outOfBounds = x < 0 || x > plot.Width || y < 0 || y > plot.Height + plotHeight;

            if (outOfBounds)
            {
                ShowEffortLabel(false);
                return;
            }

            // effort value and color under the cursor
            float effortValue = plot.GetEffortValueAtPoint(x, out y, out var color);

            // A NaN effort means the plot has no effort value at this x.
            if (Single.IsNaN(effortValue))
            {
                ShowEffortLabel(false);
                return;
            }

            // time value
            float time = plot.GetTimeAtPoint(x);

            // interval value
            float value = plot.GetIntervalValueAtPoint(x);

            UpdateEffortLabel(time, value, effortValue, x, y, color);
        }

        private void UpdateEffortLabel(float time, float value, float effort, float x, float y, Color color)
        {
            // format time
            string timeText = TimeFormatter.Format(time, TimeFormat.Style16);
            effortLabel.SetTime(timeText);

            // format effort
            UnitFormatter effortFormat =  WorkoutHelper.GetUnitFormatter(workout.Type);
            string[] parts = effortFormat.FormatParts(effort);
            effortLabel.SetEffortValue(parts[0]);
            effortLabel.SetEffortUnit(parts[1]);

            // format value
            parts = effortFormat.FormatParts(value);
            effortLabel.SetIntervalValue(parts[0]);
            effortLabel.SetIntervalUnit(parts[1]);

            // set color
            effortLabel.FontColor = Colors.Workouts.Black;
            effortLabel.BackgroundColor = color;
            effortPoint.BackgroundColor = color;

            // resize label
            effortLabel.SetPreferredSize();
            ShowEffortLabel(true);
            LayoutEffortLabel(x, y);
        }

        private void LayoutEffortLabel(float x, float y)
        {
            // position label over interval on plot
            Vector2 position = plot.Position + new Vector2(x, y);

            effortPoint.Center = position;

            // The line runs from the marker to the plot bottom; with a 300-pixel plot and y 120 it
            // is 180 pixels long.
            effortLine.Height = plot.Height - y;
            effortLine.CenterX = position.x;
            effortLine.Top = position.y;

            effortLabel.CenterX = position.x;
            // The label floats 8 pixels above the marker.
            effortLabel.Bottom = effortPoint.Top - 8;
        }

        private void ShowEffortLabel(bool show)
        {
            effortLabel.Active = show;
            effortPoint.Active = show;
            effortLine.Active = show;
        }
    }
}
