/*
 * Builds a workout chart out of a Y axis, an X axis, dashed horizontal grid lines and a plot, all
 * created as children in Initialize. A subclass's public Generate calls GenerateInternal. That
 * method stores the workout and the value selector, finds the min and max intervals, builds the Y
 * labels and keeps their fractional positions in positionsY, builds time labels for X, recreates
 * one grid line per Y label, and then has the subclass draw the plot through GeneratePlot.
 * LayoutChildren later places all pieces, using positionsY to set each grid line's height.
 * Initialize must have run before GenerateInternal, since every step uses the created children.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Chart.Axes;
using Sydenor.UI.Workout.Chart.Grids;
using PeldaRia.Maths;
using PeldaRia.Utils.Formatters;
using Sydenor.UI.Factories;
using Array = System.Array;


namespace Sydenor.UI.Workout.Chart
{
    public abstract class BaseWorkoutChart<PlotType> : UIView where PlotType : BaseWorkoutPlot
    {
        /// <summary>
        /// PlotAxisXSpace is the pixel gap between the plot and the X axis below it;
        /// PlotLabelYSpace is the gap between the Y axis labels and the plot.
        /// </summary>
        protected const int PlotAxisXSpace = 8;
        protected const int PlotLabelYSpace = 24;

        /// <summary>
        /// The X step sets how many time ticks fit in the width. The Y step is the smallest pixel
        /// distance allowed between two Y labels.
        /// </summary>
        protected const float MinAxisXTicksStep = 100;
        protected const float MinAxisYTicksStep = 50;

        protected const float GridYThickness = 1f;

        protected WorkoutData workout;
        protected Func<WorkoutIntervalData, float> valueFunc;
        protected WorkoutIntervalData maxInterval;
        protected WorkoutIntervalData minInterval;
        /// <summary>
        /// Fractions of the maximum value, filled by CreateAxisYLabels and read again in
        /// LayoutChildren; entry i belongs to gridsY[i].
        /// </summary>
        protected List<float> positionsY;
        protected readonly List<GridY> gridsY = new List<GridY>();

        protected AxisX axisX;
        protected AxisY axisY;

        protected PlotType plot;

        protected abstract void GeneratePlot(int width, int height);

        protected override void Initialize()
        {
            base.Initialize();
            axisX = UIRect.Create<AxisX>(transform, "axisX");
            axisY = UIRect.Create<AxisY>(transform, "axisY");
            plot = UIRect.Create<PlotType>(transform, "plot");
        }

        protected void GenerateInternal(WorkoutData workout, float width, float height, Func<WorkoutIntervalData, float> valueFunc = null)
        {
            this.workout = workout;
            if (valueFunc == null)
                valueFunc = s => s.PrimaryValue;
            this.valueFunc = valueFunc;

            // Min/max value
            minInterval = workout.GetMinimumInterval(valueFunc);
            // Both intervals are chosen with the same selector that later yields the label values,
            // so the extremes match the plotted values.
            maxInterval = workout.GetMaximumInterval(valueFunc);
            
            //  Axis Y
            List<string> labelsY = CreateAxisYLabels(height, out positionsY);
            axisY.SetLabels(labelsY, positionsY);
            axisY.TrimWidth();

            //  Axis X
            var labelsX = CreateAxisXLabels(width, out var positionsX);
            axisX.SetLabels(labelsX, positionsX);
            axisX.TrimHeight();

            //  Grid

            int gridWidth = (int) (width - axisY.Width - PlotLabelYSpace);
            if (gridWidth < 0)
                gridWidth = 0;

            int gridHeight = (int) (height - axisX.Height - PlotAxisXSpace);
            if (gridHeight < 0)
                gridHeight = 0;

            // Old grid lines are destroyed first so repeated Generate calls do not pile them up;
            // afterwards there is exactly one line per Y label position.
            ClearGridsY();

            for (int i = 0; i < positionsY.Count; i++)
            {
                var grid = CreateGridY(GridYStyle.Dashed, gridWidth);
                gridsY.Add(grid);
            }

            //  Plot
            GeneratePlot(gridWidth, gridHeight);
            // Moving the plot to the last sibling draws it over the grid lines created just
            // before.
            plot.SetAsLastSibling();

            Size = new UnityEngine.Vector2(width, height);
            // Placement is left to LayoutChildren, which runs later because of this flag.
            NeedsLayoutChildren = true;
        }

        protected GridY CreateGridY(GridYStyle style, int width)
        {
            var element = UIRect.Create<GridY>(transform);
            element.name = "gridY";
            element.Generate(style, width);
            // The height is set after Generate so every line ends up GridYThickness tall.
            element.Height = GridYThickness;
            return element;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The plot takes the band from 0 to plotHeight, and plotTop is the Y coordinate given
            // to the plot's and Y axis's Bottom; the X axis is placed PlotAxisXSpace further down.
            float plotHeight = Height - axisX.Height - PlotAxisXSpace;
            float plotTop = plotHeight;
            
            // The Y axis covers only the part of the plot up to the max interval value; for
            // example, plotHeight 300 with MaxIntervalValuePosition 0.8 gives a 240-pixel axis.
            axisY.Height = plotHeight * plot.MaxIntervalValuePosition;
            axisY.Left = 0;
            axisY.Bottom = plotTop;

            axisX.Width = Width - axisY.Right - PlotLabelYSpace;
            axisX.Position = new UnityEngine.Vector2(axisY.Right + PlotLabelYSpace, plotTop + PlotAxisXSpace);
            
            plot.Size = new UnityEngine.Vector2(axisX.Width, plotHeight);
            plot.Left = axisX.Left;
            plot.Bottom = plotTop;
            
            for (int i = 0; i < gridsY.Count; i++)
            {
                var view = gridsY[i];
                float position = positionsY[i];
                view.Width = axisX.Width;
                view.Left = axisX.Left;
                // Position 1 (the max value) maps to axisY.Top and 0 maps to the axis bottom; with
                // Top 60, Height 240 and position 0.5, the line is centered at 60 + 240 * 0.5 =
                // 180.
                view.CenterY = axisY.Top + axisY.Height * (1 - position);
            }
        }

        protected void ClearGridsY()
        {
            foreach (var view in gridsY)
            {
                Destroy(view.gameObject);
            }
            gridsY.Clear();
        }

        /// <summary>
        /// Tick count is floor(width / 100), at least 2, spread evenly from 0 to 1. For example,
        /// width 450 gives 4 ticks at 0, 1/3, 2/3 and 1.
        /// </summary>
        protected List<string> CreateAxisXLabels(float width, out List<float> positions)
        {
            List<string> labels = new List<string>();
            positions = new List<float>();

            float duration = workout.Duration;
            int ticks = UnityEngine.Mathf.FloorToInt(width / MinAxisXTicksStep);

            if (ticks < 2)
                ticks = 2;

            for (int i = 0; i < ticks; i++)
            {
                float position = (float) i / (ticks - 1);
                float time = duration * position;

                if (i < (ticks - 1))
                {
                    // Every tick except the last passes through VTMath.Floor(time, 10), and its
                    // position is recomputed from that time so the label sits where its shown time
                    // falls; the last tick keeps the full duration.
                    time = VTMath.Floor(time, 10);
                    position = time / duration;
                }

                time = UnityEngine.Mathf.Clamp(time, 0, duration);
                position = UnityEngine.Mathf.Clamp01(position);
                labels.Add(TimeFormatter.Format(time, TimeFormat.Style16));
                positions.Add(position);
            }

            return labels;
        }

        /// <summary>
        /// Every interval value other than the min and max is counted, the distinct values are
        /// sorted by how often they occur, and the min and max are appended last. Walking backward
        /// places the max first, then the min, then the most frequent values. A candidate is
        /// dropped if it would lie closer than MinAxisYTicksStep pixels to any label already
        /// placed, so frequent values win space over rare ones.
        /// </summary>
        protected List<string> CreateAxisYLabels(float height, out List<float> positions)
        {
            List<string> labels = new List<string>();
            positions = new List<float>();

            // max/min capped value
            float maxCappedValue = valueFunc(maxInterval);
            float minCappedValue = valueFunc(minInterval);
            
            // find uniques value
            Dictionary<float, int> values = new Dictionary<float, int>();
            foreach (var interval in workout.Intervals)
            {
                float v = valueFunc(interval);
                if (v == minCappedValue || v == maxCappedValue)
                    continue;
                if (values.ContainsKey(v))
                    values[v]++;
                else
                    values[v] = 1;
            }

            // sort uniques values by it counts
            int j = 0;
            // Two extra slots are left at the end for the min and max values.
            float[] uniqueValues = new float[values.Count + 2];
            int[] counts = new int[values.Count + 2];
            foreach (var v in values)
            {
                uniqueValues[j] = v.Key;
                counts[j] = v.Value;
                j++;
            }
            // Only the first values.Count entries are sorted, in ascending order of count, and
            // each value moves together with its count.
            Array.Sort(counts, uniqueValues, 0, values.Count);
            
            // make array of: uniques values, the max/min value
            uniqueValues[j] = minCappedValue;
            uniqueValues[j + 1] = maxCappedValue;
            
            // make labels starting from the bigger capped value to the lower capped value
            j = uniqueValues.Length - 1;
            for (; j >= 0; j--)
            {
                float value = uniqueValues[j];
                // For example, with max 300 and height 200, the value 150 lies at 0.5, which is
                // 100 pixels from the max label, so it is kept.
                float position = value / maxCappedValue;

                // check minimum space between labels with forward compatibility
                bool minStepGranted = true;
                foreach (float p in positions)
                {
                    if (UnityEngine.Mathf.Abs(p - position) * height >= MinAxisYTicksStep) continue;
                    minStepGranted = false;
                    break;
                }
                if (!minStepGranted) continue;
                labels.Add(FormatAxisYLabel(value));
                positions.Add(position);
            }

            return labels;
        }

        private string FormatAxisYLabel(float value)
        {
            // The label text uses the unit formatter chosen by the workout type.
            var formatter = WorkoutHelper.GetUnitFormatter(workout.Type);
            return formatter.Format(value, UnitFormat.Style1);
        }
    }
}
