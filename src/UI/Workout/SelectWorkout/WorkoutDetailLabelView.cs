/*
 * A detail tile whose content is a single-line bold label, 30 high, that shrinks its font from 24
 * down to 8 to fit.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class WorkoutDetailLabelView : WorkoutDetailInfoView<string, UILabel>
    {
        protected override int ContentHeight => 30;

        protected override UILabel CreateContentView()
        {
            var result = LabelFactory.Create(transform, 24, Fonts.Workouts.Roboto700);
            result.Color = Colors.Workouts.White;
            result.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            result.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            result.EnableWordWrapping = false;
            result.OverflowMode = TMPro.TextOverflowModes.Truncate;
            result.EnableAutoSizing = true;
            result.FontSizeMin = 8;
            result.FontSizeMax = result.FontSize;

            return result;
        }

        public override void SetContent(string text)
        {
            content.Text = text;
        }

        /// <summary>
        /// The colour is applied before the text and stays in effect for later calls of the
        /// one-argument overload.
        /// </summary>
        public void SetContent(string text, Color color)
        {
            content.Color = color;
            SetContent(text);
        }
    }
}
