/*
 * Specializes the two-button dialog with a localized title and a single orange Quit main button.
 * Returning null from CreateRightButton is how the second button is left out.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    public class SpectatorNoRiderDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.Other.Get("menuQuit"), null, ButtonSize.Plain, ButtonStyle.Plain);
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return null;
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("spectatorNoRiderDialogTitle");
        }
    }
}
