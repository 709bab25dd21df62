/*
 * Shows a modal "update required" dialog that cannot be closed with Escape. On tvOS it has no
 * buttons and a tvOS-specific title. Other platforms get a single green update button, and there
 * is never a right button. The title is trimmed to the dialog width. Any title height over 36 is
 * added to the dialog's height. Without a visible main button, the title is centered in the
 * dialog.
 */
using Sydenor.Backend.Updater;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Login
{
    public class UpdateRequiredDialog : TwoButtonDialog
    {
        private const int TitleInset = 10;

        protected override void Initialize()
        {
            base.Initialize();

            Modal = true;
            BlockEscape = true;
        }

        protected override Vector2 GetDialogTitleSize()
        {
            // The title is fitted to the width minus 10 on each side, then 10 more is added to its
            // height as padding.
            dialogTitleLabel.TrimSize(Width - TitleInset * 2);
            dialogTitleLabel.Height += TitleInset;

            return dialogTitleLabel.Size;
        }

        protected override Vector2 GetDialogSize()
        {
            // Before the title label exists, the base size is used unchanged.
            if (dialogTitleLabel == null)
            {
                return base.GetDialogSize();
            }

            var size = base.GetDialogSize();
            // Only height beyond 36 grows the dialog: a 50-high title adds 14.
            if (dialogTitleLabel.Height > 36)
                size.y += dialogTitleLabel.Height - 36;

            return size;
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            // tvOS is detected by either the build configuration or the runtime platform, and
            // either one removes the update button.
            if (BuildConfig.GetInstance().IsTvOs || UIScreenUtil.Platform() == PlatformType.TvOS)
                return null;

            return ButtonFactory.CreateGreen(parent, I18n.General.Get("updateButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return null;
        }

        protected override string GetDialogTitle()
        {
            if (BuildConfig.GetInstance().IsTvOs || UIScreenUtil.Platform() == PlatformType.TvOS)
                return I18n.Other.Get("updateRequiredDialogTitleTvOS");

            return I18n.Other.Get("updateRequiredDialogTitle");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The size is recomputed after the base layout, so it takes in the title height
            // measured during that pass.
            Size = GetDialogSize();

            // With no update button, as on tvOS, the title is centered in the whole dialog.
            if (MainButton == null || !MainButton.Active)
            {
                if (dialogTitleLabel != null)
                {
                    dialogTitleLabel.Center = Size / 2;
                }
            }
        }
    }
}
