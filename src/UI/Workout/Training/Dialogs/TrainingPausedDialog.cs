/*
 * Shows the paused-workout dialog with two actions. Exit uses the cancel style and resume uses the
 * default style, and each forwards to the ExitAction or ResumeAction delegate if one is set. Only
 * the resume button is restyled, with a play icon on the right; exit keeps the base button.
 */
using System;
using Sydenor.UI.Workout.Dialogs;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.Dialogs
{
    public class TrainingPausedDialog : BaseDialog
    {
        private const string PlayIconPath = "Images/Workouts/Icons/icon-play";

        public Action ExitAction { get; set; }

        public Action ResumeAction { get; set; }

        private DialogAction exitAction;
        private DialogAction resumeAction;

        protected override void Initialize()
        {
            base.Initialize();

            SetTitle(I18n.Workout.Get("workoutPaused").ToUpper());
            SetMessage(I18n.Workout.Get("workoutPausedDescription"));

            // The delegates are read only when an action fires, so callers may set them after
            // Initialize.
            exitAction = new DialogAction(I18n.Workout.Get("exitWorkout"), DialogActionStyle.Cancel, () =>
            {
                ExitAction?.Invoke();
            });
            resumeAction = new DialogAction(I18n.Workout.Get("resume"), DialogActionStyle.Default, () =>
            {
                ResumeAction?.Invoke();
            });

            // Exit is added before resume.
            AddAction(exitAction);
            AddAction(resumeAction);
        }

        protected override UIButton CreateButton(DialogAction action)
        {
            // The action is matched by reference against resumeAction. It gets the same
            // play-button styling as the start dialog: a 24 by 24 black icon, spacing of 8, insets
            // of 16 and 8, and a width fitted to the content.
            if (action == resumeAction)
            {
                var button = base.CreateButton(action);
                button.Icon = Resources.Load<Sprite>(PlayIconPath);
                button.IconPosition = IconPosition.Right;
                button.Image.Size = new Vector2(24, 24);
                button.Image.Color = Colors.Workouts.Black;
                button.Space = 8;
                button.LeftInset = 16;
                button.RightInset = 8;
                button.SetPreferredWidth();

                return button;
            }

            return base.CreateButton(action);
        }
    }
}
