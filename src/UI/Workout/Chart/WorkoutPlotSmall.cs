/*
 * Draws a compact interval silhouette: each column is dark up to its bar height, overwritten
 * above, and topped by a two-pixel line in the interval's band colour. Heights scale to the
 * highest interval value, and no gap is left between intervals.
 */
using System;
using Sydenor.Backend.Workout;
using UnityEngine;
using WorkoutLibrary = Sydenor.Backend.Workout.WorkoutData;
using WorkoutInterval = Sydenor.Backend.Workout.WorkoutIntervalData;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutPlotSmall : BaseWorkoutPlot
    {
        private const int CapThickness = 2;

        public void Generate(WorkoutLibrary workout, int width, int height, Func<WorkoutInterval, float> valueFunc = null)
        {
            if(valueFunc == null)
            {
                valueFunc = s => s.PrimaryValue;
            }

            Texture2D texture = CreateTexture(width, height, false);

            GenerateWorkoutTexture(texture, workout, valueFunc);

            texture.Apply();

            Texture = texture;
        }

        private void GenerateWorkoutTexture(Texture2D texture, WorkoutLibrary workout, Func<WorkoutInterval, float> valueFunc)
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

            float duration = 0.0f;

            foreach(WorkoutInterval interval in workout.Intervals)
            {
                duration += interval.Duration;
            }

            if(duration == 0.0f)
            {
                return;
            }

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

            MaxValue = intervalMaxValue;
            // With a cap of 2, e.g. 40 rows give 39, so the tallest bar's line covers rows 38 and
            // 39.
            int intervalMaxValueY = textureHeight - CapThickness + 1;
            MaxValuePosition = (float)intervalMaxValueY / textureHeight;
            MaxIntervalValuePosition = MaxValuePosition;

            Color32[] topColors = new Color32[textureHeight];

            for(int i = 0; i < topColors.Length; i ++)
            {
                topColors[i] = (Color32)Colors.Workouts.Black40;
            }

            // Never filled, so it holds default Color32 values and overwrites everything above
            // each bar.
            Color32[] bottomColors = new Color32[textureHeight];

            float intervalStart = 0.0f;

            foreach(WorkoutInterval interval in workout.Intervals)
            {
                float intervalValue = valueFunc(interval);
                float intervalT = intervalValue / intervalMaxValue;
                int barHeight = Mathf.RoundToInt(intervalMaxValueY * intervalT);
                Color intervalColor = WorkoutHelper.GetIntervalColor(intervalValue, workout.Type);

                // Fill

                float intervalEnd = intervalStart + interval.Duration;
                int xMin = Mathf.RoundToInt(intervalStart * pps);
                int xMax = Mathf.RoundToInt(intervalEnd * pps);

                // Columns run from the rounded start to the rounded end, so neighbouring intervals
                // meet without overlap.
                for(int x = xMin; x < xMax; x ++)
                {
                    if(barHeight > 0)
                    {
                        texture.SetPixels32(x, 0, 1, barHeight, topColors);
                    }

                    if(textureHeight - barHeight > 0)
                    {
                        texture.SetPixels32(x, barHeight, 1, textureHeight - barHeight, bottomColors);
                    }

                    // The line covers rows barHeight-1 and barHeight and is drawn after the fill,
                    // so it overwrites the boundary rows.
                    for(int j = -1; j < 1; j ++)
                    {
                        texture.SetPixel(x, barHeight + j, intervalColor);
                    }
                }

                intervalStart = intervalEnd;
            }
        }
    }
}
