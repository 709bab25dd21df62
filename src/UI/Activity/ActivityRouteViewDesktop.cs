/*
 * Desktop route card at 448 by 187, using the base layout unchanged.
 */
#nullable enable

namespace Sydenor.UI.Activity
{
    public class ActivityRouteViewDesktop : ActivityRouteViewBase
    {
        protected override int ViewHeight => 187;

        protected override int ViewWidth => 448;
    }
}
