/*
 * Compact desktop career layout with the card height reduced to 140.
 */
namespace Sydenor.UI.Activity.Career
{
    public class ActivityCareerViewMobileCompact : ActivityCareerViewDesktopCompact
    {
        protected override int ViewHeight => 140;
    }
}
