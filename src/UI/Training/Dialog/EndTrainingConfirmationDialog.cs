/*
 * Builds the confirmation shown before ending a training: a green continue main button, an orange
 * end-training button on the right, and a localized title. Unlike the race confirmation, it has no
 * mode methods, so its texts stay as built.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class EndTrainingConfirmationDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(
                parent,
                I18n.Training.Get("continueButton"),
                null,
                ButtonSize.Plain,
                ButtonStyle.Plain
            );
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(
                parent,
                I18n.Training.Get("endTrainingButton"),
                null,
                ButtonSize.Plain,
                ButtonStyle.Plain
            );
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("endTrainingConfirmationDialogTitle");
        }
    }
}
