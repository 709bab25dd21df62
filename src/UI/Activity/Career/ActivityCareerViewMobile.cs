/*
 * Desktop career layout with the card height reduced to 140.
 */
namespace Sydenor.UI.Activity.Career
{
    public class ActivityCareerViewMobile : ActivityCareerViewDesktop
    {
        protected override int ViewHeight => 140;
    }
}
