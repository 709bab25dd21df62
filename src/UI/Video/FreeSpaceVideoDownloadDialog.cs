/*
 * Dialog shown when a video download does not fit in free disk space. It offers a blue Cancel
 * button and an orange Manage button, is modal, ignores Escape and uses a fixed 368 by 167 size
 * instead of the base size.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Video
{
    public class FreeSpaceVideoDownloadDialog : TwoButtonDialog
    {
        /// <summary>
        /// The 108-unit title area leaves 59 of the dialog's 167 units outside the title.
        /// </summary>
        private const int TitleHeight = 108;
        private const int DialogHeight = 167;

        protected override void Initialize()
        {
            base.Initialize();
            BlockEscape = true;
            Modal = true;
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateBlue(parent, I18n.General.Get("cancelButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.General.Get("manageButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
        }

        protected override string GetDialogTitle()
        {
            return I18n.Other.Get("videoNotEnoughSpaceDialogText");
        }

        protected override Vector2 GetDialogSize()
        {
            return new Vector2(368, DialogHeight);
        }

        protected override Vector2 GetDialogTitleSize()
        {
            // The title is 20 units narrower than Width; for a width of 368 that gives 348.
            return new Vector2(Width - 20, TitleHeight);
        }
    }
}
