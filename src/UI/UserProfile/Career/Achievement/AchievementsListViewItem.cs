/*
 * Grid row of AchievementView cards, used by the lifetime section.
 */
namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementsListViewItem : AchievementsListViewItemBase<AchievementView>
    {
    }
}
