/*
 * Desktop variant of the video manager screen that supplies a desktop title view.
 */
using Sydenor.UI.Common.Title;

namespace Sydenor.UI.Video
{
    public class VideoManagerScreenDesktop : VideoManagerScreenBase
    {
        public override TitleViewBase CreateTitle()
        {
            return PeldaRia.UI.UIRect.Create<TitleViewDesktop>(transform);
        }
    }
}
