/*
 * Builds a fixed-size upload dialog with a workout title field, a multi-line description field and
 * a boxed preview of the workout profile. Initialize creates the controls, Set fills them from a
 * WorkoutData, and WorkoutTitle and WorkoutDescription read back whatever the user has typed.
 * Positions are absolute offsets within the 429 by 624 dialog, and the base class's first two
 * buttons are pinned to the bottom corners.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.Dialogs;
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class UploadWorkoutDialog : BaseDialog
    {
        /// <summary>
        /// Null until Initialize has created the input; otherwise it holds the current text,
        /// including the user's edits.
        /// </summary>
        public string WorkoutTitle => workoutTitleInput == null ? null : workoutTitleInput.Text;

        public string WorkoutDescription => workoutDescriptionInput == null ? null : workoutDescriptionInput.Text;

        private const int DialogWidth = 429;
        private const int DialogHeight = 624;

        private UILabel workoutTitleLabel;
        private UILabel workoutDescriptionLabel;
        private UILabel workoutProfileLabel;

        private UIInputField workoutTitleInput;
        private UIInputField workoutDescriptionInput;
        private UIView workoutProfileView;
        private WorkoutPlotSmall workoutProfile;

        protected override void Initialize()
        {
            base.Initialize();

            CreateTitleLabel();
            titleLabel.Text = I18n.Workout.Get("uploadWorkout").ToUpper();
            // The upper-cased title is trimmed to fit within the maximum width minus the
            // horizontal insets.
            titleLabel.TrimSize(MaxWidth - Insets.leftRight);

            workoutTitleLabel = LabelFactory.Create(transform, 16, Fonts.Workouts.Roboto400);
            workoutTitleLabel.name = nameof(workoutTitleLabel);
            workoutTitleLabel.Color = Colors.Workouts.Light;
            workoutTitleLabel.Alignment = TextAnchor.MiddleLeft;
            workoutTitleLabel.Text = I18n.Workout.Get("workoutTitle");
            workoutTitleLabel.TrimSize(MaxWidth - Insets.leftRight);

            workoutTitleInput = InputFieldFactory.Workouts.Create(transform);
            workoutTitleInput.name = nameof(workoutTitleInput);
            // Fields span the dialog width minus the horizontal insets.
            workoutTitleInput.Size = new Vector2(DialogWidth - Insets.leftRight, 56);

            workoutDescriptionLabel = LabelFactory.Create(transform, 16, Fonts.Workouts.Roboto400);
            workoutDescriptionLabel.name = nameof(workoutDescriptionLabel);
            workoutDescriptionLabel.Color = Colors.Workouts.Light;
            workoutDescriptionLabel.Alignment = TextAnchor.MiddleLeft;
            workoutDescriptionLabel.Text = I18n.Workout.Get("workoutDescription");
            workoutDescriptionLabel.TrimSize(MaxWidth - Insets.leftRight);

            workoutDescriptionInput = InputFieldFactory.Workouts.Create(transform);
            workoutDescriptionInput.name = nameof(workoutDescriptionInput);
            // Label and placeholder are top-aligned, so multi-line text starts at the top of the
            // 160-high box.
            workoutDescriptionInput.Label.Alignment = TextAnchor.UpperLeft;
            workoutDescriptionInput.Placeholder.Alignment = TextAnchor.UpperLeft;
            workoutDescriptionInput.Label.VerticalOverflow = VerticalWrapMode.Truncate;
            workoutDescriptionInput.Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            // In a TMP_InputField, MultiLineNewline makes Enter insert a line break instead of
            // ending the edit.
            workoutDescriptionInput.InputFieldComponent.lineType = TMP_InputField.LineType.MultiLineNewline;
            workoutDescriptionInput.Size = new Vector2(DialogWidth - Insets.leftRight, 160);

            workoutProfileLabel = LabelFactory.Create(transform, 16, Fonts.Workouts.Roboto400);
            workoutProfileLabel.name = nameof(workoutProfileLabel);
            workoutProfileLabel.Color = Colors.Workouts.Light;
            workoutProfileLabel.Alignment = TextAnchor.MiddleLeft;
            workoutProfileLabel.Text = I18n.Workout.Get("workoutProfile");
            workoutProfileLabel.TrimSize(MaxWidth - Insets.leftRight);

            workoutProfileView = UIRect.Create<UIView>(transform);
            workoutProfileView.name = nameof(workoutProfileView);
            workoutProfileView.SetCornerRadius(8);
            workoutProfileView.BackgroundColor = Colors.Workouts.Surface;
            workoutProfileView.BorderColor = Colors.Workouts.White8;
            workoutProfileView.BorderWidth = 1;
            // A rounded, bordered 88-high box that frames the profile plot.
            workoutProfileView.Size = new Vector2(DialogWidth - Insets.leftRight, 88);

            workoutProfile = UIRect.Create<WorkoutPlotSmall>(workoutProfileView.transform, nameof(workoutProfile));
            // The plot is fixed at 317x40 and centred in the box during layout.
            workoutProfile.Size = new Vector2(317, 40);
        }

        /// <summary>
        /// Must be called after Initialize, since it writes into the controls created there.
        /// </summary>
        public void Set(WorkoutData workout)
        {
            workoutTitleInput.Text = workout.Name;
            workoutDescriptionInput.Text = workout.Description;
            // The plot is rendered at its current pixel size, 317x40.
            workoutProfile.Generate(workout, (int)workoutProfile.Width, (int)workoutProfile.Height);
        }

        public override void SetPreferredSize()
        {
            // The size is fixed and does not depend on the content.
            Size = new Vector2(DialogWidth, DialogHeight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each label sits 24 above its field, and each field ends 24 above the next label. The
            // title field spans 128 to 184, before the label at 208; the description spans 232 to
            // 392, before 416; the profile box spans 440 to 528, leaving 96 of the 624 height for
            // the buttons.
            workoutTitleLabel.Position = new Vector2(Insets.left, 104);
            workoutTitleInput.Position = new Vector2(Insets.left, 128);

            workoutDescriptionLabel.Position = new Vector2(Insets.left, 208);
            workoutDescriptionInput.Position = new Vector2(Insets.left, 232);

            workoutProfileLabel.Position = new Vector2(Insets.left, 416);
            workoutProfileView.Position = new Vector2(Insets.left, 440);
            workoutProfile.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            // This needs at least two base buttons. The first is aligned with the left inset and
            // the second with the right inset, both at the bottom inset.
            buttons[0].Layout(0f, 1f, 0f, 1f, Insets.left, 0, 0, Insets.bottom);
            buttons[1].Layout(1f, 1f, 1f, 1f, 0, 0, Insets.right, Insets.bottom);
        }
    }
}
