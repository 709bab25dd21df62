/*
 * Configures a training dialog with a small green finish button as its main action, a localized
 * cooldown title, and no footer text, which the null footer return leaves out.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class CoolDownDialog : TrainingDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(
                parent,
                I18n.Training.Get("finishButton"),
                null,
                ButtonSize.Small,
                ButtonStyle.Plain
            );
        }

        protected override string GetDialogFooterText()
        {
            return null;
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("cooldownDialogTitle");
        }
    }
}
