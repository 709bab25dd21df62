/*
 * Mobile variant of the video manager screen that supplies a mobile title view.
 */
using Sydenor.UI.Common.Title;

namespace Sydenor.UI.Video
{
    public class VideoManagerScreenMobile : VideoManagerScreenBase
    {
        public override TitleViewBase CreateTitle()
        {
            return PeldaRia.UI.UIRect.Create<TitleViewMobile>(transform);
        }
    }
}
