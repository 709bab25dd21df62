/*
 * Confirmation dialog for deleting a video, laid out like the cancel-download dialog: a localized
 * title, a blue "no" main button and an orange "yes" right button.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Video
{
    public class DeleteVideoDialog : TwoButtonDialog
    {
        protected override void Initialize()
        {
            base.Initialize();
            // Escape is blocked, so only a button choice closes the dialog.
            BlockEscape = true;
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateBlue(parent, I18n.General.Get("noButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.General.Get("yesButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
        }

        protected override string GetDialogTitle()
        {
            return I18n.Other.Get("videoDeleteVideoDialogTitle");
        }
    }
}
