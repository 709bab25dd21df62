/*
 * Mobile variant of the last-activities screen, which only supplies the mobile title view.
 */
using Sydenor.UI.Common.Title;

namespace Sydenor.UI.Menu.Activity
{
    public class LastActivitiesScreenMobile : LastActivitiesScreenBase
    {
        protected override TitleViewBase CreateTitleView()
        {
            return Create<TitleViewMobile>(transform);
        }
    }
}
