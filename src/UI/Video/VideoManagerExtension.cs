/*
 * Extension that checks a video's size against the manager's reported free space. When the video
 * does not fit, it informs the user and returns false.
 */
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.Configurations;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Video
{
    public static class VideoManagerExtension
    {
        public static bool CheckFreeSpaceForVideoDownload(this RouteVideoManager videoManager, long videoSize, DialogsView dialogsView = null, Action dialogAction = null)
        {
            long freeSpace = videoManager.GetFreeSpaceForVideoDownload();
            // A negative free-space value skips the check and returns true. With 500 free, an 800
            // video fails; with 900 free, it passes.
            if (freeSpace > -1 && freeSpace < videoSize)
            {
                // When IsLorvavoApp is false or no dialogs view is given, only an error flash
                // message appears.
                if (!BuildConfig.GetInstance().IsLorvavoApp)
                {
                    FlashMessageFactory.CreateError(I18n.Other.Get("videoNotEnoughSpaceErrorMessage"), global::PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6).Show();
                    return false;
                }

                if (dialogsView == null)
                {
                    FlashMessageFactory.CreateError(I18n.Other.Get("videoNotEnoughSpaceErrorMessage"), global::PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6).Show();
                    return false;
                }

                var fsVids = dialogsView.ShowDialog<FreeSpaceVideoDownloadDialog>();
                // The dialog's right button runs dialogAction, but the method returns false at
                // once without waiting for a choice.
                fsVids.RightButtonClickAction = dialogAction;
                return false;
            }
            return true;
        }
    }
}
