/*
 * Draws each interval as a bar coloured by its value band, and keeps per-interval hit boxes and
 * colours for later lookups. GenerateWorkoutTexture fills the three arrays in the same pass that
 * paints the bars. The lookup methods therefore return data only after Generate has run with a
 * workout whose highest value is positive. Bar heights scale to the workout's own highest
 * interval, while font colours scale to the type-wide ceiling from WorkoutHelper.
 */
using System;
using Sydenor.Backend.Workout;
using UnityEngine;
using WorkoutLibrary = Sydenor.Backend.Workout.WorkoutData;
using WorkoutInterval = Sydenor.Backend.Workout.WorkoutIntervalData;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutPlot : BaseWorkoutPlot
    {
        private const int CapThickness = 4;
        private const int BarSpace = 4;

        /// <summary>
        /// Texture-pixel boxes with y counted down from the top, one per interval in workout order.
        /// </summary>
        private RectInt[] intervalBoundingBoxes;

        private Color[] intervalColors;
        private Color[] intervalFontColors;


        public void Generate(WorkoutLibrary workout, int width, int height, Func<WorkoutInterval, float> valueFunc = null)
        {
            if(valueFunc == null)
            {
                valueFunc = s => s.PrimaryValue;
            }

            Texture2D texture = CreateTexture(width, height);

            GenerateWorkoutTexture(texture, workout, valueFunc);

            texture.Apply();

            Texture = texture;
        }

        /// <summary>
        /// Converts a top-left-origin plot point into texture pixels and returns the first interval
        /// whose box contains it, or -1. RectInt.Contains includes min edges and excludes max
        /// edges, so points in gaps or above a bar hit nothing.
        /// </summary>
        public int GetIntervalIndexAtPoint(float x, float y)
        {
            if(intervalBoundingBoxes == null)
            {
                return -1;
            }

            Texture texture = Texture;

            if(texture == null)
            {
                return -1;
            }

            int textureWidth  = texture.width;
            int textureHeight = texture.height;

            if(textureWidth == 0 || textureHeight == 0)
            {
                return -1;
            }

            if(x < 0 || y < 0 || x > Width || y > Height)
            {
                return -1;
            }

            float scaleX = textureWidth / Width;
            float scaleY = textureHeight / Height;

            int pointX = Mathf.RoundToInt(x * scaleX);
            int pointY = Mathf.RoundToInt(y * scaleY);

            Vector2Int point = new Vector2Int(pointX, pointY);

            for(int i = 0; i < intervalBoundingBoxes.Length; i ++)
            {
                if(intervalBoundingBoxes[i].Contains(point))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Scales an interval's box back to plot units; index must be below the interval count, or
        /// the array access throws.
        /// </summary>
        public Rect GetIntervalBoundingBox(int index)
        {
            if(intervalBoundingBoxes == null)
            {
                return default(Rect);
            }

            Texture texture = Texture;

            if(texture == null)
            {
                return default(Rect);
            }

            int textureWidth  = texture.width;
            int textureHeight = texture.height;

            if(textureWidth == 0 || textureHeight == 0)
            {
                return default(Rect);
            }

            float scaleX = Width / textureWidth;
            float scaleY = Height / textureHeight;

            RectInt intervalRect = intervalBoundingBoxes[index];

            return new Rect(intervalRect.xMin * scaleX, intervalRect.yMin * scaleY, intervalRect.width * scaleX, intervalRect.height * scaleY);
        }

        /// <summary>
        /// Same index rule as GetIntervalBoundingBox; before generation the result is the default
        /// colour.
        /// </summary>
        public Color GetIntervalColor(int index)
        {
            if(intervalColors == null)
            {
                return default(Color);
            }

            return intervalColors[index];
        }

        public Color GetIntervalFontColor(int index)
        {
            if(intervalFontColors == null)
            {
                return default(Color);
            }

            return intervalFontColors[index];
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
            // E.g. 100 rows give 98, so the tallest bar's cap reaches the top row.
            int intervalMaxValueY = textureHeight - CapThickness / 2;
            MaxValuePosition = (float)intervalMaxValueY / textureHeight;
            MaxIntervalValuePosition = MaxValuePosition;
            // Type-wide ceiling, used only to place each interval on the font-colour gradient.
            float maxWorkoutValue = WorkoutHelper.GetMaximumIntervalValue(workout.Type);

            Color32[] columnColors = new Color32[textureHeight];

            float intervalStart = 0.0f;
            int intervalsCount = workout.Intervals.Count;
            intervalBoundingBoxes = new RectInt[intervalsCount];
            intervalColors = new Color[intervalsCount];
            intervalFontColors = new Color[intervalsCount];

            for(int i = 0; i < intervalsCount; i ++)
            {
                WorkoutInterval interval = workout.Intervals[i];

                float intervalValue = valueFunc(interval);
                float intervalT = intervalValue / intervalMaxValue;
                int barHeight = Mathf.RoundToInt(intervalMaxValueY * intervalT);
                // E.g. a value of 150 against a ceiling of 300 gives 0.5.
                float intervalTotalT = intervalValue / maxWorkoutValue;

                // Fill

                Color color = WorkoutHelper.GetIntervalColor(intervalValue, workout.Type);
                Color capColor = color;
                // The fill uses the band colour at 0.24 alpha, while the four-row cap uses it at
                // full strength.
                capColor.a = 0.24f;
                Color32 capColorColorFinalColor = (Color32)capColor;

                for(int j = 0; j < barHeight; j ++)
                {
                    columnColors[j] = capColorColorFinalColor;
                }

                // Cap

                Color32 color32 = color;

                for(int j = -CapThickness / 2; j < CapThickness / 2; j ++)
                {
                    int capY = barHeight + j;

                    if(capY >= 0 && capY < textureHeight)
                    {
                        columnColors[capY] = color32;
                    }
                }

                // Draw

                int drawHeight = Mathf.Min(barHeight + CapThickness / 2, textureHeight);

                intervalColors[i] = color;
                intervalFontColors[i] = Colors.Workouts.GetPowerGradientFontColor(intervalTotalT);

                float intervalEnd = intervalStart + interval.Duration;
                int xMin = Mathf.RoundToInt(intervalStart * pps);
                int xMax = Mathf.RoundToInt(intervalEnd * pps);

                int capWidth = xMax - xMin;
                int spaceHalfWidth = 3;
                // Same gap rule as the effort plot: (capWidth - 3) / 2 clamped to 0..2, trimmed
                // only on inner edges.
                int cappedHalfWidth = Mathf.Clamp((capWidth - spaceHalfWidth) / 2, 0, CapThickness / 2);

                if(i > 0)
                {
                    xMin += cappedHalfWidth;
                }

                if(i < intervalsCount - 1)
                {
                    xMax -= cappedHalfWidth;
                }

                // The box spans from the bar top down to the bottom in top-down rows, leaves out
                // the cap rows above barHeight, and uses the trimmed x range so gaps don't
                // register.
                intervalBoundingBoxes[i] = new RectInt(xMin, textureHeight - barHeight, xMax - xMin, barHeight);

                if(drawHeight > 0)
                {
                    for(int x = xMin; x < xMax; x ++)
                    {
                        texture.SetPixels32(x, 0, 1, drawHeight, columnColors);
                    }
                }

                intervalStart = intervalEnd;
            }
        }
    }
}
