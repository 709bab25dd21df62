/*
 * Creates workout control buttons under a given parent. Each public method pairs one icon path
 * with one translation key and passes the loaded sprite and the localized text to Create. Create
 * builds the button and applies the icon and tooltip to it.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.Controls
{
    public class WorkoutControlButtonFactory
    {
        /// <summary>
        /// Paths are relative to a Resources folder and have no file extension, as Resources.Load
        /// expects.
        /// </summary>
        private const string IncreaseResistanceIcon = "Images/Workouts/Icons/icon-plus";
        private const string DecreaseResistanceIcon = "Images/Workouts/Icons/icon-minus";
        private const string ResetResistanceIcon = "Images/Workouts/Icons/icon-reset";
        private const string SkipIntervalIcon = "Images/Workouts/Icons/icon-skip";
        private const string PauseIcon = "Images/Workouts/Icons/icon-pause";

        /// <summary>
        /// Sets the icon and then the tooltip text. Setting the text also trims the tooltip label,
        /// so the button's next layout sizes the tooltip to fit the text.
        /// </summary>
        private static WorkoutControlButton Create(Transform parent, Sprite icon, string tooltipText)
        {
            var button = UIRect.Create<WorkoutControlButton>(parent);
            button.SetIcon(icon);
            button.SetTooltipText(tooltipText);

            return button;
        }

        public static WorkoutControlButton CreateIncreaseResistance(Transform parent)
        {
            return Create(parent, Resources.Load<Sprite>(IncreaseResistanceIcon), I18n.Workout.Get("increaseResistance"));
        }

        public static WorkoutControlButton CreateDecreaseResistance(Transform parent)
        {
            return Create(parent, Resources.Load<Sprite>(DecreaseResistanceIcon), I18n.Workout.Get("decreaseResistance"));
        }

        public static WorkoutControlButton CreateResetResistance(Transform parent)
        {
            return Create(parent, Resources.Load<Sprite>(ResetResistanceIcon), I18n.Workout.Get("resetResistance"));
        }

        public static WorkoutControlButton CreateSkipInterval(Transform parent)
        {
            return Create(parent, Resources.Load<Sprite>(SkipIntervalIcon), I18n.Workout.Get("skipInterval"));
        }

        public static WorkoutControlButton CreatePause(Transform parent)
        {
            return Create(parent, Resources.Load<Sprite>(PauseIcon), I18n.Workout.Get("pauseTraining"));
        }
    }
}
