/*
 * Yes/no confirmation with a localized tutorial-skip title, a green "yes" main button and an
 * orange "no" right button. Only the buttons and the title are supplied here.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class SkipTutorialDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.General.Get("yesButton"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.General.Get("noButton"));
        }
        
        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("skipTutorialDialogTitle");
        }
    }
}
