/*
 * Pause dialog with a title, a wrapping description, a green continue button and an orange
 * end-training button. The description is created before the base initialization so the size
 * calculation can measure it. The dialog height then grows with the description, and
 * LayoutChildren keeps the description just above the buttons.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class TrainingPausedDialog : TwoButtonDialog
    {
        private const int Spacing = 4;
        
        private UILabel descriptionLabel;

        protected override void Initialize()
        {
            // GetDialogSize reads descriptionLabel, so it is created before base.Initialize.
            descriptionLabel = Factories.LabelFactory.Create(transform, 12);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Text = I18n.Training.Get("trainingPausedDialogDescription");
            descriptionLabel.Color = Colors.White;
            
            base.Initialize();
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("continueButton"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.Training.Get("endTrainingButton"));
        }

        protected override string GetDialogTitle() =>
            I18n.Training.Get("trainingPausedDialogTitle");

        protected override Vector2 GetDialogSize()
        {
            // The description wraps to at most 348 units, leaving a 10-unit margin on each side of
            // the 368-wide dialog.
            descriptionLabel.TrimSize(348);

            // For a 32-high description, the height is 95 + 32 + 4 = 131.
            return new Vector2(
                368,
                95 + descriptionLabel.Height + Spacing);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The description's bottom edge is kept 8 units above the main button.
            descriptionLabel.Bottom = MainButton.Top - 8;
            descriptionLabel.CenterX = dialogTitleLabel.CenterX;
        }
    }
}
