/*
 * Draws a workout chart into a texture with three layers: translucent bars for the original
 * workout's intervals, opaque caps at the modified workout's values, and a white curve of power
 * samples. Generate creates the texture and stores the value selector. UpdatePlot clears and
 * redraws that same texture, so it needs a prior Generate. Each draw sets the duration, MaxValue
 * and the position fractions that GetX and GetY reuse. Power samples are converted and smoothed in
 * PrepareEffortData, then split at skips and thinned in FilterEffortData, before being scaled and
 * drawn as Bezier chains.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Workout;
using PeldaRia.Utils.Drawing;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutTrainingPlot : BaseWorkoutPlot
    {
        private const int CapThickness = 4;
        private const int EffortCurveThickness = 4;
        private const int BarSpace = 4;
        
        static readonly Color EffortCurveColor = Colors.Workouts.White;

        /// <summary>
        /// This is the fraction of the texture height reached by the highest thinned curve point.
        /// </summary>
        public float MaxEffortValuePosition { get; private set; }

        private Func<WorkoutIntervalData, float> valueFunc;
        /// <summary>
        /// Total duration of the original intervals from the last draw; GetX divides by it.
        /// </summary>
        private float duration;

        public void Generate(WorkoutData workoutOrig, WorkoutData workoutModif,
            WorkoutEffortPlotData effortData, int width, int height,
            Func<WorkoutIntervalData, float> valueFunc = null)
        {
            if (valueFunc == null)
                valueFunc = s => s.PrimaryValue;
            
            this.valueFunc = valueFunc;

            var texture = CreateTexture(width, height, true);
            GenerateWorkoutTexture(texture, workoutOrig, workoutModif, effortData, valueFunc);
            texture.Apply();
            Texture = texture;
        }

        public void UpdatePlot(WorkoutData workoutOrig, WorkoutData workoutModif, WorkoutEffortPlotData effortData)
        {
            var texture = Texture as Texture2D;
            ClearTexture(texture);
            GenerateWorkoutTexture(texture, workoutOrig, workoutModif, effortData, valueFunc);
            texture.Apply();
        }

        /// <summary>
        /// Example: Width 600 and duration 1200 map time 300 to x = 150.
        /// </summary>
        public float GetX(float time)
        {
            return time * (Width / duration);
        }

        /// <summary>
        /// Example: texture height 202 makes MaxValuePosition 200/202, so when Height is 202,
        /// GetY(MaxValue) is 200, the top of the plot area.
        /// </summary>
        public float GetY(float value)
        {
            return value / MaxValue * MaxValuePosition * Height;
        }

        private void GenerateWorkoutTexture(Texture2D texture, WorkoutData workoutOrig, WorkoutData workoutModif,
            WorkoutEffortPlotData effortData, Func<WorkoutIntervalData, float> valueFunc)
        {
            // Each early return draws nothing, and MaxValue and the position properties keep their
            // previous values.
            if (workoutOrig == null)
                return;

            int width = texture.width;
            int height = texture.height;
            if (width == 0 || height == 0)
                return;

            // calc horizontal scale
            duration = 0;
            foreach (var interval in workoutOrig.Intervals)
                duration += interval.Duration;
            if (duration == 0)
                return;
            
            // Pixels per unit of duration; for example, width 600 over duration 1200 gives 0.5.
            float hscale = width / duration;
            
            // calc vertical scale
            var itvlMaxOrig = workoutOrig.GetMaximumInterval(valueFunc);
            var itvlMaxModif = workoutModif.GetMaximumInterval(valueFunc);
            if (itvlMaxOrig == null || itvlMaxModif == null)
                return;

            var itvlMaxOrigValue = valueFunc(itvlMaxOrig);
            var itvlMaxModifValue = valueFunc(itvlMaxModif);
            var maxIntervalValue = Mathf.Max(itvlMaxOrigValue, itvlMaxModifValue);
            if (maxIntervalValue <= 0)
                return;

            // Two rows are kept free above the tallest value.
            int plotHeight = height - 2;
            
            float maxEffortValue = 0;
            var effortPreparedData = PrepareEffortData(effortData, workoutOrig.Type);
            for (var i = 0; i < effortPreparedData.Count; i++)
            {
                if (effortPreparedData[i] > maxEffortValue)
                    maxEffortValue = effortPreparedData[i];
            }

            var vmax = Mathf.Max(maxIntervalValue, maxEffortValue);
            // This scale uses the smoothed raw maximum and only feeds curve thinning. The final
            // pscale uses the thinned curve's maximum, which can be lower because thinned points
            // are averages.
            var vscale = plotHeight / vmax;

            float thikness = EffortCurveThickness;
            var curves = FilterEffortData(effortPreparedData, effortData?.Skips, hscale, vscale, thikness);
            maxEffortValue = 0;
            foreach (var curve in curves)
            {
                for (int i = 0; i < curve.ys.Count; i++)
                {
                    if (curve.ys[i] > maxEffortValue)
                        maxEffortValue = curve.ys[i];
                }
            }

            MaxValue = Mathf.Max(maxIntervalValue, maxEffortValue);
            MaxValuePosition = (float)plotHeight / height;
            // Example: height 202, an interval maximum of 300 and a curve maximum of 250 give
            // MaxValue 300, MaxValuePosition ≈ 0.990, MaxIntervalValuePosition ≈ 0.990 and
            // MaxEffortValuePosition 0.825.
            MaxIntervalValuePosition = MaxValuePosition * (maxIntervalValue / MaxValue);
            MaxEffortValuePosition = MaxValuePosition * (maxEffortValue / MaxValue);
            var pscale = plotHeight / MaxValue;

            // original intervals
            var colors = new Color32[height];
            var intervalColorDict = new Dictionary<int, Color>();
            var cap = 3;
            float offset = 0; // prepare offset for the first gap
            int count = workoutOrig.Intervals.Count;
            for (int i = 0; i < count; i++)
            {
                var interval = workoutOrig.Intervals[i];

                // calc single bar height
                var value = valueFunc(interval);
                var percent = value / MaxValue;
                int pheight = Mathf.RoundToInt(plotHeight * percent);
                
                // prepare and save color
                Color color = WorkoutHelper.GetIntervalColor(value, workoutOrig.Type);
                // The color is saved before its alpha is lowered, so caps for the same Id use the
                // opaque color.
                intervalColorDict[interval.Id] = color;
                
                // modify color for background layer
                color.a = 0.24f;
                Color32 color32 = color;
                    
                // prepare the single column for fast rendering (fewer drawing calls)
                for (int p = 0; p < pheight; p++)
                    colors[p] = color32;

                // calc intervals
                var start = offset;
                var end = offset + interval.Duration;
                var ps = Mathf.RoundToInt(start * hscale);
                var pe = Mathf.RoundToInt(end * hscale);
                
                // calc cap width
                var ca = Mathf.Clamp((pe - ps - cap) / 2, 0, 2);

                // trim ends
                if (i > 0) ps += ca;
                if (i < count - 1) pe -= ca;

                // draw the bar
                if (pheight > 0)
                {
                    for (int p = ps; p < pe; p++)
                    {
                        // Texture rows start at the bottom, so the bars grow upward from row 0.
                        texture.SetPixels32(p, 0, 1, pheight, colors);
                    }
                }

                offset = end;
            }
            
            // processed intervals
            offset = 0;
            count = workoutModif.Intervals.Count;
            for (int i = 0; i < count; i++)
            {
                var interval = workoutModif.Intervals[i];

                // Skipped intervals draw nothing and add no time, so the caps after them shift
                // left.
                if (interval.IsSkipped())
                    continue;

                var value = valueFunc(interval);
                var percent = value / MaxValue;
                int pheight = Mathf.RoundToInt(plotHeight * percent);
                // Every non-skipped modified interval must share an Id with an original interval,
                // or this lookup throws.
                Color32 color32 = intervalColorDict[interval.Id];

                for (int p = 0; p < CapThickness; p++)
                    colors[p] = color32;

                // calc intervals
                var start = offset;
                var end = offset + interval.Duration;
                var ps = Mathf.RoundToInt(start * hscale);
                var pe = Mathf.RoundToInt(end * hscale);
                
                // calc cap width
                var ca = Mathf.Clamp((pe - ps - cap) / 2, 0, 2);

                // trim ends
                if (i > 0 && workoutModif.Intervals[i-1].Id != interval.Id) ps += ca;
                // Neighboring entries with the same Id form one bar with no gap cut between them.
                if (i < count - 1 && workoutModif.Intervals[i+1].Id != interval.Id) pe -= ca;

                // draw the cap
                int start_cap = Mathf.Max(0, pheight - CapThickness);
                int height_cap = pheight - start_cap;
                if (height_cap > 0)
                {
                    for (int p = ps; p < pe; p++)
                    {
                        texture.SetPixels32(p, start_cap, 1, height_cap, colors);
                    }
                }

                offset += interval.Duration;
            }
            
            // prepare pen
            var pen = new Pen(EffortCurveColor, thikness);

            // draw effort curve
            foreach (var curve in curves)
            {
                var xs = curve.xs;
                var ys = curve.ys;
                
                count = ys.Count;
                for (int i = 0; i < count; i++)
                {
                    // Points are scaled in place into pixel coordinates.
                    xs[i] *= hscale;
                    ys[i] *= pscale;
                }

                // A curve with a single point is not drawn.
                if (count == 2)
                {
                    texture.DrawLine(pen, (int)xs[0], (int)ys[0], (int)xs[1], (int)ys[1]);
                }
                else if (count > 2)
                {
                    float lastMidX = xs[0];
                    float lastMidY = ys[0];
                    // Each step runs from the previous midpoint to the next midpoint, with the
                    // point between them as control. With 3 points this loop is skipped, and a
                    // single Bezier covers the whole curve.
                    for (int i = 1; i < count - 2; i++)
                    {
                        float midx = (xs[i] + xs[i + 1]) / 2;
                        float midy = (ys[i] + ys[i + 1]) / 2;
                        texture.DrawQuadraticBezier(pen, lastMidX, lastMidY, xs[i], ys[i], midx, midy);
                        lastMidX = midx;
                        lastMidY = midy;
                    }
                    // The final segment ends exactly on the last point, using the second-to-last
                    // point as control.
                    texture.DrawQuadraticBezier(pen, lastMidX, lastMidY, xs[count - 2], ys[count - 2], xs[count - 1], ys[count - 1]);
                }
            }
        }

        private List<float> PrepareEffortData(WorkoutEffortPlotData effortData, WorkoutType workoutType)
        {
            List<float> converted = new List<float>();
            if (effortData == null || effortData.PowerSamples == null || effortData.PowerSamples.Count == 0)
                return converted;
            
            // Converting 1 W gives a single factor that scales every sample linearly.
            double powerToVisualUnitsCoeff = WorkoutHelper.ConvertWattsToWorkoutUnits(1, workoutType, effortData.Weight, effortData.Ftp);
            
            for (int i = 0; i < effortData.PowerSamples.Count; i++)
            {
                float power = (float)effortData.PowerSamples[i];
                // A NaN sample is replaced by 0 so it cannot spread through the smoothing
                // averages.
                if (float.IsNaN(power))
                    power = 0;
                converted.Add(power * (float)powerToVisualUnitsCoeff);
            }

            // smooth function, 5 point window, 3 passes, ignoring edge points
            int count = 3;
            for (int c = 0; c < count; c++)
            {
                int s = converted.Count - 2;
                for (int i = 2; i < s; i++)
                {
                    // The averaging is done in place, so each average already uses the updated
                    // values at i-1 and i-2. Lists shorter than 5 samples are left unchanged.
                    converted[i] = 0.2f * (converted[i - 2] + converted[i - 1] + converted[i] + converted[i + 1] + converted[i + 2]);
                }
            }
            
            return converted;
        }

        private List<Curve> FilterEffortData(List<float> effortData, List<WorkoutIntervalSkip> skips, float pps, float ppu, float dens)
        {
            var result = new List<Curve>();
            if (effortData == null || effortData.Count == 0)
                return result;

            int size = effortData.Count;
            
            // separate all curves by gaps in training because they cause huge jumps in power
            // stores the starts and skip times for each curve
            var curveStarts = new List<int>();
            var curveSkips = new List<float>();
            curveStarts.Add(0);
            curveSkips.Add(0);
            if (skips != null)
            {
                foreach (var skip in skips)
                {
                    // The training time cast to int serves as a sample index. Example: training
                    // time 100, workout time 120 and duration 30 give start 101 and a shift of 50,
                    // so sample 101 plots at x = 151.
                    var start = (int)skip.TrainingTime + 1;
                    var skip_time = (float)(skip.WorkoutTime - skip.TrainingTime + skip.Duration);
                    // Skips at or past the last sample are dropped. Starts are used in the order
                    // given, so skips must come in ascending order.
                    if (start < size)
                    {
                        curveStarts.Add(start); // start of the new curve after the gap
                        curveSkips.Add(skip_time);
                    }
                }
            }
            // This entry is an end marker. Curve c spans curveStarts[c] to curveStarts[c+1]
            // inclusive, so each boundary sample belongs to both neighboring curves.
            curveStarts.Add(size - 1);

            // filter smaller data for each curve
            int anchor = Mathf.CeilToInt(1 / pps); // 1 sec anchor in pixels
            // Example: pps 0.5 and dens 4 give anchor 2 and window 8 samples.
            int window = Mathf.CeilToInt(dens / pps); // density threshold in pixels
            
            for (int c = 0; c < curveStarts.Count - 1; c++)
            {
                var curve = new Curve();
                var xs = curve.xs;
                var ys = curve.ys;
                int start = curveStarts[c];
                int end = curveStarts[c+1];
                float skip = curveSkips[c];
                float avg = 0;
                float sum = 0;
                int count = 0;
                for (int i = start; i <= end; i++)
                {
                    sum += effortData[i]; // accumulate sum
                    count++;

                    avg = sum / count; // recalc average value
                    // A point is emitted after window samples, or earlier once at least anchor
                    // samples have been averaged and that average differs from the last point by
                    // more than dens pixels.
                    bool win = count == window; // reached density threshold window
                    bool pos = false; // reached density threshold visual
                    if (count >= anchor && ys.Count > 0)
                    {
                        float last = ys[ys.Count - 1];
                        pos = Mathf.Abs(avg - last) * ppu > dens;
                    }

                    if (win || pos)
                    {
                        // The first emitted point is preceded by one at the curve's start, so each
                        // curve begins at its first sample.
                        if (xs.Count == 0 && i != start)
                        {
                            xs.Add(start + skip);
                            ys.Add(avg);
                        }

                        xs.Add(i + skip);
                        ys.Add(avg);
                        sum = 0;
                        count = 0;
                    }
                }

                // if anything left in the accumulator
                if (count > 0)
                {
                    // The leftover average closes the curve at its end sample.
                    avg = sum / count;
                    if (xs.Count == 0 && end != start)
                    {
                        xs.Add(start + skip);
                        ys.Add(avg);
                    }

                    xs.Add(end + skip);
                    ys.Add(avg);
                }

                result.Add(curve);
            }

            return result;
        }

        /// <summary>
        /// Parallel coordinate lists in time and value units, which GenerateWorkoutTexture scales
        /// to pixels in place.
        /// </summary>
        private class Curve
        {
            public List<float> xs = new List<float>();
            public List<float> ys = new List<float>();
        }
    }
}
