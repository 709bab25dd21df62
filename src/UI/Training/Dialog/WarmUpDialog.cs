/*
 * Warm-up training dialog with a small green start button and a localized title. It has no footer
 * text, so its footer label stays empty.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class WarmUpDialog : TrainingDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("startButton"), null, ButtonSize.Small);
        }

        protected override string GetDialogFooterText() => null;

        protected override string GetDialogTitle() =>
            I18n.Training.Get("warmUpDialogTitle");
    }
}
