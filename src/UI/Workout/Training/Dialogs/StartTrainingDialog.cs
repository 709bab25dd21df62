/*
 * Shows a ready-to-start dialog with a single start action. Choosing it calls the StartAction
 * delegate, if one is set. CreateButton gives that action's button a play icon on the right, and
 * any other action gets the base button.
 */
using System;
using Sydenor.UI.Workout.Dialogs;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.Dialogs
{
    public class StartTrainingDialog : BaseDialog
    {
        private const string PlayIconPath = "Images/Workouts/Icons/icon-play";

        private DialogAction startAction;

        public Action StartAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            SetTitle(I18n.Workout.Get("startWorkoutReady").ToUpper());
            SetMessage(I18n.Workout.Get("startWorkoutDescription"));

            startAction = new DialogAction(I18n.Workout.Get("startWorkout"), DialogActionStyle.Default, () =>
            {
                // StartAction is read when the action fires, so callers may assign it after
                // Initialize.
                StartAction?.Invoke();
            });
            AddAction(startAction);
        }

        protected override UIButton CreateButton(DialogAction action)
        {
            // The action is matched by reference against the instance stored in startAction.
            if (action == startAction)
            {
                var button = base.CreateButton(action);
                button.Icon = Resources.Load<Sprite>(PlayIconPath);
                button.IconPosition = IconPosition.Right;
                // The icon is 24 by 24 with 8 units between it and the label, inside insets of 16
                // on the left and 8 on the right. SetPreferredWidth then fits the button to this
                // content.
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
