/*
 * Renders a workout's interval bars and a smoothed curve of recorded power into one texture, then
 * answers hover queries against it. Generate stores the workout and value function and calls
 * GenerateWorkoutTexture. That method sums the durations, converts power samples to workout units
 * (PrepareEffortData), splits and thins them into curves at skip points (FilterEffortData), sets
 * the shared vertical scale, and draws the bars and then the curve. GetEffortValueAtPoint,
 * GetIntervalValueAtPoint and GetTimeAtPoint read the curves, duration and ppu left behind, so
 * they only give results after a successful Generate.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Workout;
using PeldaRia.Maths;
using PeldaRia.Utils.Drawing;
using UnityEngine;
using WorkoutLibrary = Sydenor.Backend.Workout.WorkoutData;
using WorkoutInterval = Sydenor.Backend.Workout.WorkoutIntervalData;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutEffortPlot : BaseWorkoutPlot
    {
        private static readonly Color EffortCurveColor = Colors.Workouts.Jonquil;

        private const int CapThickness = 4;
        private const int EffortCurveThickness = 4;
        private const int BarSpace = 4;

        private WorkoutLibrary        workout;
        /// <summary>
        /// Kept from Generate so GetIntervalValueAtPoint reports the same quantity the bars were
        /// drawn from.
        /// </summary>
        private Func<WorkoutInterval, float> valueFunc;
        /// <summary>
        /// Sum of all interval durations, in the units of Duration; GetTimeAtPoint maps 0..Width
        /// across this span.
        /// </summary>
        private float duration;

        /// <summary>
        /// One curve per stretch between skip breakpoints; once drawing is done their coordinates
        /// are texture pixels, not sample indices or units.
        /// </summary>
        private List<Curve> curves;
        /// <summary>
        /// Vertical pixels per value unit; zero until a texture with a positive maximum has been
        /// generated, which GetEffortValueAtPoint treats as no data.
        /// </summary>
        private float ppu;

        /// <summary>
        /// Fraction of texture height at the highest thinned effort value, e.g. 0.99 * 150 / 200 =
        /// 0.7425 when efforts peak at 150 against a MaxValue of 200.
        /// </summary>
        public float MaxEffortValuePosition {get; private set;}

        /// <summary>
        /// Parallel point lists of equal length; xs rise within one curve because points are added
        /// in sample order with a single constant shift.
        /// </summary>
        private class Curve
        {
            public List<float> xs;
            public List<float> ys;

            public Curve()
            {
                xs = new List<float>();
                ys = new List<float>();
            }
        }

        /// <summary>
        /// Builds a new texture and assigns it to Texture only after Apply; valueFunc defaults to
        /// PrimaryValue. Early exits inside GenerateWorkoutTexture still yield a blank texture.
        /// </summary>
        public void Generate(WorkoutLibrary workout, WorkoutEffortPlotData effortData, int width, int height, Func<WorkoutInterval, float> valueFunc = null)
        {
            this.workout = workout;

            if(valueFunc == null)
            {
                valueFunc = s => s.PrimaryValue;
            }

            this.valueFunc = valueFunc;

            Texture2D texture = CreateTexture(width, height);

            GenerateWorkoutTexture(texture, workout, effortData, valueFunc);

            texture.Apply();

            Texture = texture;
        }

        /// <summary>
        /// Maps x to workout time and returns the value of the interval at that time, or NaN
        /// outside 0..Width.
        /// </summary>
        public float GetIntervalValueAtPoint(float x)
        {
            float time = GetTimeAtPoint(x);

            if(float.IsNaN(time))
            {
                return float.NaN;
            }

            var interval = workout.GetInterval(time);
            return valueFunc(interval);
        }

        /// <summary>
        /// Returns the effort under x in workout units, with y set to the curve height as a
        /// top-down offset in plot units and color set to the curve colour; when nothing lies under
        /// x, the result and y are NaN and color is default.
        /// </summary>
        public float GetEffortValueAtPoint(float x, out float y, out Color color)
        {
            y = float.NaN;
            color = default(Color);

            if(curves == null || curves.Count == 0)
            {
                return float.NaN;
            }

            if(ppu == 0)
            {
                return float.NaN;
            }

            if(x < 0 || x > Width)
            {
                return float.NaN;
            }

            Texture texture = Texture;

            if(texture == null)
            {
                return float.NaN;
            }

            int textureWidth  = texture.width;
            int textureHeight = texture.height;

            if(textureWidth == 0 || textureHeight == 0)
            {
                return float.NaN;
            }

            float scaleX = textureWidth / Width;
            float scaleY = textureHeight / Height;

            // Moves x into texture pixels, the space the curve points were scaled into while
            // drawing.
            x *= scaleX;

            float value = float.NaN;

            // The first curve whose x range covers the point wins; a point in a gap between curves
            // leaves value NaN.
            foreach(Curve curve in curves)
            {
                List<float> xs = curve.xs;
                List<float> ys = curve.ys;

                if (x < xs[0] || x > xs[xs.Count - 1])
                {
                    continue;
                }

                // BinarySearch yields the exact index or the complement of the next larger one;
                // for x between xs[i-1] and xs[i], y comes from those two neighbours.
                int i = xs.BinarySearch(x);

                if (i < 0)
                {
                    i = ~i;
                }

                if (i == 0)
                {
                    y = ys[0];
                    value = y;
                }
                else if (i == xs.Count)
                {
                    y = ys[i - 1];
                    value = y;
                }
                else
                {
                    y = VTMath.Lerp(xs[i - 1], ys[i - 1], xs[i], ys[i], x);
                    value = VTMath.Lerp(xs[i - 1], ys[i - 1], xs[i], ys[i], x);
                }

                break;
            }

            // Flips y from bottom-up texture rows to a top-down offset, and value / ppu turns
            // pixels back into workout units.
            if(!float.IsNaN(value))
            {
                color = EffortCurveColor;
                y = (textureHeight - y) / scaleY;
            }

            return value / ppu;
        }

        /// <summary>
        /// Linear mapping, e.g. Width 300, duration 1800 and x 150 give 900.
        /// </summary>
        public float GetTimeAtPoint(float x)
        {
            if(x < 0 || x > Width)
            {
                return float.NaN;
            }

            return (duration * (x / Width));
        }

        /// <summary>
        /// Draws in texture pixels with row 0 at the bottom; a null workout, zero size, zero total
        /// duration or non-positive maximum leaves the texture blank and the scale fields
        /// unchanged.
        /// </summary>
        private void GenerateWorkoutTexture(Texture2D texture, WorkoutLibrary workout, WorkoutEffortPlotData effortData, Func<WorkoutInterval, float> valueFunc)
        {
            if(workout == null)
            {
                return;
            }

            int textureWidth  = texture.width;
            int textureHeight = texture.height;

            if(textureWidth == 0 || textureHeight == 0)
            {
                return;
            }

            duration = 0.0f;

            foreach(WorkoutInterval interval in workout.Intervals)
            {
                duration += interval.Duration;
            }

            if(duration == 0.0f)
            {
                return;
            }

            // Pixels per unit of duration, e.g. 600 pixels over 1200 gives 0.5.
            float pps = textureWidth / duration;

            WorkoutInterval maximumInterval = workout.GetMaximumInterval(valueFunc);

            if(maximumInterval == null)
            {
                return;
            }

            float intervalMaxValue = valueFunc(maximumInterval);

            if(intervalMaxValue <= 0)
            {
                return;
            }

            // Keeps half a stroke free at the top so the tallest cap or curve is not clipped; a
            // 200-row texture gives 198.
            int intervalMaxValueY = textureHeight - Mathf.Max(EffortCurveThickness, CapThickness) / 2;

            // Prepare curve data

            float userEffortMaxValue = 0.0f;

            List<float> effortDataPoints = PrepareEffortData(effortData, workout.Type);

            for(int i = 0; i < effortDataPoints.Count; i ++)
            {
                if(effortDataPoints[i] > userEffortMaxValue)
                {
                    userEffortMaxValue = effortDataPoints[i];
                }
            }

            // This first scale covers the larger of the interval and raw effort peaks, so the
            // change threshold in FilterEffortData is measured in pixels.
            float effortMaxValue = Mathf.Max(intervalMaxValue, userEffortMaxValue);
            float maxValueMult = intervalMaxValueY / effortMaxValue;
            float dens = EffortCurveThickness;

            curves = FilterEffortData(effortDataPoints, effortData?.Skips, pps, maxValueMult, dens);

            // The peak is recomputed from the thinned curves, because averaging can lower it;
            // MaxValue and ppu use this figure.
            userEffortMaxValue = 0;

            foreach(Curve curve in curves)
            {
                for(int i = 0; i < curve.ys.Count; i ++)
                {
                    if(curve.ys[i] > userEffortMaxValue)
                    {
                        userEffortMaxValue = curve.ys[i];
                    }
                }
            }

            MaxValue = Mathf.Max(userEffortMaxValue, intervalMaxValue);
            MaxValuePosition = (float)intervalMaxValueY / textureHeight;
            MaxIntervalValuePosition = MaxValuePosition * (intervalMaxValue / MaxValue);
            MaxEffortValuePosition = MaxValuePosition * (userEffortMaxValue / MaxValue);
            // E.g. 198 rows over a MaxValue of 300 gives 0.66 pixels per unit.
            ppu = intervalMaxValueY / MaxValue;

            // Generate interval curve

            Color32[] columnColors = new Color32[textureHeight];
            Color32 capColor = (Color32)Colors.Workouts.White8;
            Color32 barCapColor = (Color32)Colors.Workouts.White40;

            float intervalStart = 0.0f;
            int intervalsCount = workout.Intervals.Count;

            for(int i = 0; i < intervalsCount; i ++)
            {
                WorkoutInterval interval = workout.Intervals[i];
                float intervalValue = valueFunc(interval);
                float intervalT = intervalValue / MaxValue;
                int barHeight = Mathf.RoundToInt(intervalMaxValueY * intervalT);

                // Fill

                for(int j = 0; j < barHeight; j ++)
                {
                    // The column buffer is reused across intervals, but only its lowest drawHeight
                    // entries reach the texture, so leftovers from a taller earlier bar never
                    // show.
                    columnColors[j] = capColor;
                }

                // Cap

                for(int j = -CapThickness / 2; j < CapThickness / 2; j ++)
                {
                    // The cap band covers rows barHeight-2 to barHeight+1, clipped to the texture.
                    int capY = barHeight + j;

                    if(capY >= 0 && capY < textureHeight)
                    {
                        columnColors[capY] = barCapColor;
                    }
                }

                // Draw

                int drawHeight = Mathf.Min(barHeight + CapThickness / 2, textureHeight);

                float intervalEnd = intervalStart + interval.Duration;
                int xMin = Mathf.RoundToInt(intervalStart * pps);
                int xMax = Mathf.RoundToInt(intervalEnd * pps);

                int capWidth = xMax - xMin;
                int spaceHalfWidth = 3;
                // Inner edges are pulled in to leave a gap: (capWidth - 3) / 2 clamped to 0..2, so
                // a 20-pixel bar loses 2 pixels per inner side and a 4-pixel bar loses none. The
                // first bar's left edge and the last bar's right edge stay put.
                int cappedHalfWidth = Mathf.Clamp((capWidth - spaceHalfWidth) / 2, 0, CapThickness / 2);

                if(i > 0)
                {
                    xMin += cappedHalfWidth;
                }

                if(i < intervalsCount - 1)
                {
                    xMax -= cappedHalfWidth;
                }

                if(drawHeight > 0)
                {
                    for(int x = xMin; x < xMax; x ++)
                    {
                        // Writes drawHeight rows from row 0 up in each column; rows above keep the
                        // texture's initial content.
                        texture.SetPixels32(x, 0, 1, drawHeight, columnColors);
                    }
                }

                intervalStart = intervalEnd;
            }

            // Generate effort curve

            Pen pen = new Pen(EffortCurveColor, EffortCurveThickness);

            // Scales points in place from samples and units to pixels, leaving the stored curves
            // in the pixel space that GetEffortValueAtPoint searches.
            foreach(Curve curve in curves)
            {
                List<float> xs = curve.xs;
                List<float> ys = curve.ys;
                int pointsCount = ys.Count;

                for(int i = 0; i < pointsCount; i ++)
                {
                    xs[i] *= pps;
                    ys[i] *= ppu;
                }

                // A one-point curve draws nothing; two points give a straight line.
                if(pointsCount == 2)
                {
                    Graphics2D.DrawLine(texture, pen, (int)xs[0], (int)ys[0], (int)xs[1], (int)ys[1]);
                }
                else if(pointsCount > 2)
                {
                    // Midpoint smoothing: each interior point acts as a Bezier control point and
                    // the stroke passes through midpoints, ending on the last point. With four
                    // points, p0 runs to mid(p1,p2) via p1, then on to p3 via p2; with three, only
                    // the final call runs.
                    float xPrev = xs[0];
                    float yPrev = ys[0];

                    for(int i = 1; i < pointsCount - 2; i ++)
                    {
                        float xMid = (xs[i] + xs[i + 1]) * 0.5f;
                        float yMid = (ys[i] + ys[i + 1]) * 0.5f;

                        Graphics2D.DrawQuadraticBezier(texture, pen, xPrev, yPrev, xs[i], ys[i], xMid, yMid);

                        xPrev = xMid;
                        yPrev = yMid;
                    }

                    Graphics2D.DrawQuadraticBezier(texture, pen, xPrev, yPrev, xs[pointsCount - 2], ys[pointsCount - 2], xs[pointsCount - 1], ys[pointsCount - 1]);
                }
            }
        }

        /// <summary>
        /// Scales each sample by the conversion of one watt, so the conversion is treated as
        /// proportional; NaN samples count as zero, and missing data gives an empty list.
        /// </summary>
        private List<float> PrepareEffortData(WorkoutEffortPlotData effortData, WorkoutType workoutType)
        {
            List<float> result = new List<float>();

            if(effortData == null || effortData.PowerSamples == null || effortData.PowerSamples.Count == 0)
            {
                return result;
            }

            float powerMultToUnits = (float)Sydenor.Backend.Workout.WorkoutHelper.ConvertWattsToWorkoutUnits(1, workoutType, effortData.Weight, effortData.Ftp);

            for (int i = 0; i < effortData.PowerSamples.Count; i++)
            {
                float value = (float)effortData.PowerSamples[i];

                if(float.IsNaN(value))
                {
                    value = 0;
                }

                result.Add(value * powerMultToUnits);
            }

            // Smooth

            int smoothingPasses = 3;

            // Three in-place passes of a five-point moving average; the first and last two values
            // never change, and lists under five items are untouched. Each average already uses
            // the updated left neighbours.
            for( int pass = 0; pass < smoothingPasses; pass++ )
            {
                for( int i = 2; i < result.Count - 2; i++ )
                {
                    result[i] = ( result[i - 2] + result[i - 1] + result[i] + result[i + 1] + result[i + 2] ) / 5;
                }
            }

            return result;
        }

        /// <summary>
        /// Emits a point when a running average has spanned maxDelta samples, or when, after
        /// minDelta samples, it has moved more than dens pixels from the last point. x is sample
        /// index plus the stretch's shift, and y stays in units.
        /// </summary>
        private List<Curve> FilterEffortData(List<float> effortData, List<Sydenor.Backend.Workout.WorkoutIntervalSkip> skips, float pps, float ppu, float dens)
        {
            List<Curve> curves = new List<Curve>();

            if (effortData == null || effortData.Count == 0)
            {
                return curves;
            }

            int dataCount = effortData.Count;

            // Prepare breakpoints

            List<int> idxBreaks = new List<int>();
            List<float> shifts = new List<float>();

            // The first stretch starts at sample 0 with no shift and the last break is the final
            // sample, so n breakpoints give n-1 curves.
            idxBreaks.Add(0);
            shifts.Add(0);

            if (skips != null)
            {
                foreach(Sydenor.Backend.Workout.WorkoutIntervalSkip skip in skips)
                {
                    // A new stretch starts one sample after TrainingTime; later samples shift by
                    // WorkoutTime - TrainingTime + Duration to line up with workout time.
                    int breakPoint = (int)skip.TrainingTime + 1;
                    float shift = (float)(skip.WorkoutTime - skip.TrainingTime + skip.Duration);

                    if (breakPoint < dataCount)
                    {
                        idxBreaks.Add(breakPoint);
                        shifts.Add(shift);
                    }
                }
            }

            idxBreaks.Add(dataCount - 1);

            // Filtering effort data into curves

            float minDelta = Mathf.CeilToInt(1f / pps);
            // Samples per pixel and per dens pixels, rounded up; pps 0.5 with dens 4 gives 2 and
            // 8.
            float maxDelta = Mathf.CeilToInt(dens / pps);

            for (int i = 0; i < idxBreaks.Count - 1; i++)
            {
                var curve = new Curve();
                List<float> xs = curve.xs;
                List<float> ys = curve.ys;
                // The end index of one stretch is the start of the next, so that boundary sample
                // is averaged into both curves.
                int start = idxBreaks[i];
                int end = idxBreaks[i + 1];
                float shift = shifts[i];
                float previousValue;
                float sum = 0.0f;
                int segmentCount = 0;

                for (int j = start; j <= end; j++)
                {
                    sum += effortData[j];
                    segmentCount++;

                    previousValue = sum / segmentCount;

                    bool reachedMaxDelta = segmentCount == maxDelta;
                    bool changedEnough = false;

                    if(segmentCount >= minDelta && ys.Count > 0)
                    {
                        float lastY = ys[ys.Count - 1];

                        // Ignore small changes

                        changedEnough = ((Mathf.Abs(previousValue - lastY) * ppu) > dens);
                    }

                    if(reachedMaxDelta || changedEnough)
                    {
                        // Zero value can never be removed

                        if (xs.Count == 0 && j != start)
                        {
                            // When the first emission falls after the first sample, a point at the
                            // stretch start is added, so the curve begins at the break.
                            xs.Add(start + shift);
                            ys.Add(previousValue);
                        }

                        xs.Add(j + shift);
                        ys.Add(previousValue);

                        sum = 0.0f;
                        segmentCount = 0;
                    }
                }

                // Flushes leftover samples as a final point at end, so every stretch ends on its
                // last sample.
                if (segmentCount > 0)
                {
                    previousValue = sum / segmentCount;

                    // Zero value can never be removed

                    if(xs.Count == 0 && end != start)
                    {
                        xs.Add(start + shift);
                        ys.Add(previousValue);
                    }

                    xs.Add(end + shift);
                    ys.Add(previousValue);
                }

                curves.Add(curve);
            }

            return curves;
        }
    }

    /// <summary>
    /// Input for WorkoutEffortPlot: power samples, skips that split the curve, and the FTP and
    /// weight passed to the watts-to-units conversion; null or empty samples draw no curve.
    /// </summary>
    public class WorkoutEffortPlotData
    {
        public List<double> PowerSamples;
        public List<Sydenor.Backend.Workout.WorkoutIntervalSkip> Skips;
        public double Ftp;
        public double Weight;
    }
}
