using UnityEngine;

namespace PeldaRia.UI.Util
{
    /// <summary>
    /// Picks the UI layout family for the running player.
    /// </summary>
    public static class UIScreenUtil
    {
        /// <summary>
        /// Mobile on Android and iOS, TvOS on Apple TV, Desktop on desktop players; in the editor
        /// the family chosen in UIScreen.EditorPlatformType.
        /// </summary>
        public static PlatformType Platform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                case RuntimePlatform.IPhonePlayer:
                    return PlatformType.Mobile;
                case RuntimePlatform.tvOS:
                    return PlatformType.TvOS;
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.LinuxEditor:
                    return UIScreen.EditorPlatformType;
                default:
                    return PlatformType.Desktop;
            }
        }
    }
}
