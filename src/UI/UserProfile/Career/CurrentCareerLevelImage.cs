/*
 * Shows a career level image that stays inactive until its picture has loaded. SetLevel applies a
 * new URL only when it is not null or blank, so a blank value keeps the previous image. In every
 * case it then refreshes visibility and requests layout.
 */
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
    public class CurrentCareerLevelImage : Sydenor.UI.Common.UICachedImageView
    {
        protected override void Initialize()
        {
            base.Initialize();
            Loaded = UpdateCareerLevelImageColor;
            UpdateCareerLevelImageColor();
        }

        public void SetLevel(string url)
        {
            if (!string.IsNullOrWhiteSpace(url)) {
                Url = url;
            }
            UpdateCareerLevelImageColor();
            NeedsLayoutChildren = true;
        }

        private void UpdateCareerLevelImageColor()
        {
            if (IsLoaded) {
                Active = true;
                Color = Color.white;
            } else {
                Sprite = null;
                Active = false;
                Color = BackgroundColor;
            }
        }
    }
}
