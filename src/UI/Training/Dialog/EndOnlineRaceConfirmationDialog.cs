/*
 * Builds a two-button confirmation dialog with a localized title and a single green exit-anyway
 * main button. The right-hand button factory returns null, so this class builds no second action.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class EndOnlineRaceConfirmationDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(
                parent,
                I18n.Training.Get("exitAnywayButton"),
                null,
                ButtonSize.Plain,
                ButtonStyle.Plain
            );
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return null;
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("doNotExitRaceTitle");
        }
    }
}
