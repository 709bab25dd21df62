/*
 * Gathers static UI helpers: reference screen heights and the scale derived from them, an avatar
 * address built from a user id, fill sizing for raw images, the iOS safe-area left inset, and
 * opening web addresses in the system browser or, when app config forbids that, showing the
 * address in a dialog.
 */
using Sydenor.Backend.Settings;
using Sydenor.UI.Dialog;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;
using I18n = Sydenor.UI.Localizations.I18n;

namespace Sydenor.UI
{
    public static partial class UIUtils
    {
        public static float DefaultHeight => ScreenHeight(ScreenOrientation.Landscape);
        public static float PortraitHeight => ScreenHeight(ScreenOrientation.Portrait);

        public static float ScreenHeight(ScreenOrientation orientation)
        {
            // Reference heights are 576 landscape and 667 portrait on mobile, and 768 and 1024 on
            // other platforms.
            return UIScreenUtil.Platform() == PlatformType.Mobile
                ? (orientation == ScreenOrientation.Landscape ? 576f : 667f)
                : (orientation == ScreenOrientation.Landscape ? 768f : 1024f);
        }

        public static float GetScale(float globalUIScale)
        {
            // Always divides by the landscape reference height; for example, a mobile screen 1152
            // pixels high with globalUIScale 1 gives 1152 / 576 = 2.
            return (Screen.height / DefaultHeight) * globalUIScale;
        }

        public static string GetAvatarUrl(int userId)
        {
            return string.Format("https://cdn.avatars.example/useravatar/{0}/avatar_mobile.jpg", userId);
        }

        public static void SetImageSizeToFill(UIRawImage image, float targetWidth, float targetHeight)
        {
            var imageRatio = (float) image.Texture.width / image.Texture.height;
            var targetRatio = targetWidth / targetHeight;
            // Scales to cover the target while keeping the texture ratio, so one side matches and
            // the other overflows; for example, a 200x100 texture (ratio 2) in a 100x100 target
            // takes this branch and becomes 200x100.
            if (imageRatio > targetRatio)
            {
                image.Size = new Vector2(targetHeight * imageRatio, targetHeight);
            }
            else
            {
                image.Size = new Vector2(targetWidth, targetWidth / imageRatio);
            }
        }

        public static float GetSafeLeftOffset()
        {
            // Only mobile iOS builds report the safe area's left edge in pixels; elsewhere the
            // offset is 0.
            if (UIScreenUtil.Platform() == PlatformType.Mobile 
                && BuildConfig.GetInstance().IsIOs)
            {
                return Screen.safeArea.position.x;
            }

            return 0.0f;
        }

        /// <summary>
        /// Navigate web URL by external system internet browser
        /// when settings generalExternalBrowser is on
        /// otherwise show dialog with web URL
        /// </summary>
        /// <param name="url">A url</param>
        /// <param name="dialogsView">A dialogview object</param>
        public static void NavigateUrlOrShowDialog(string url, DialogsView dialogsView)
        {
            if (AppConfig.CanUseExternalBrowser)
            {
                OpenUrl(url);
                return;
            }
            
            // With external browsing off and no dialog host, the call does nothing.
            if (dialogsView == null)
            {
                return;
            }

            var dialog = dialogsView.ShowDialog<EmptyInfoDialog>();
                
            dialog.TitleText = I18n.Settings.Get("generalMoreInfoDialogTitle");
            // The address is passed in quotes to the localized description text.
            dialog.DescriptionText = I18n.Settings.Get("devicesMoreInfoVisitWebDialogText", $"\"{url}\"");
        }
        
        /// <summary>
        /// Navigate web URL by external system internet browser
        /// NOTE: not depend on settings generalExternalBrowser
        /// </summary>
        /// <param name="url">A url</param>
        public static void OpenUrl(string url)
        {
            Application.OpenURL(url);
        }
        
        public static void OpenUrl(System.Uri url)
        {
            Application.OpenURL(url.ToString());
        }

        /// <summary>
        /// Declared inside this class, so within it this name refers to this enum rather than
        /// Unity's ScreenOrientation.
        /// </summary>
        public enum ScreenOrientation
        {
            Portrait,
            Landscape
        }
    }
}
