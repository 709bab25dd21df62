/*
 * Workout-sized career-point badge: a 49-unit coin centered in a 71-unit progress ring with a
 * 6-unit stroke, and a size-28 label to the right of the ring.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Career
{
    public class WorkoutTrainingCareerPointsView : BaseTrainingCareerPointsView
    {
        private const float CoinSize = 49f;
        private const int DefaultProgressBarDiameter = 71;
        private const float DefaultProgressBarThickness = 6f;
        private const float LabelIndent = 8;

        protected override Vector2 IconViewSize => new Vector2(CoinSize, CoinSize);

        protected override int ProgressBarDiameter => DefaultProgressBarDiameter;
        protected override float ProgressBarThickness => DefaultProgressBarThickness;
        /// <summary>
        /// Zero width with horizontal overflow lets the points text run as wide as it needs.
        /// </summary>
        protected override Vector2 PointsLabelSize => new Vector2(0, 34);
        protected override TMPro.TMP_FontAsset PointsLabelFont => Fonts.Workouts.FiraSansCondensed800;
        protected override int PointsLabelFontSize => 28;

        protected override void Initialize()
        {
            base.Initialize();

            // The view is only as large as the ring, 71 × 71; the label is laid out beyond that
            // width.
            Size = Vector2.one * ProgressBarDiameter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float centerY = Height * 0.5f;

            progressBarImage.Left = 0;
            progressBarImage.CenterY = centerY;

            // The label begins 8 units after the ring, at x = 79 for a ring at 0 with diameter 71.
            careerPointsLabel.Left = progressBarImage.Right + LabelIndent;
            careerPointsLabel.CenterY = centerY;

            // Centers the coin on the ring, leaving 11 units of margin on each side of the 49-unit
            // coin.
            iconView.Center = progressBarImage.Center;
        }
    }
}
