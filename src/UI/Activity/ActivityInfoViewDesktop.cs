/*
 * Desktop card that only fixes the base layout's height.
 */
namespace Sydenor.UI.Activity
{
    public class ActivityInfoViewDesktop : ActivityInfoViewBase
    {
        protected override int ViewHeight => 391;
    }
}
