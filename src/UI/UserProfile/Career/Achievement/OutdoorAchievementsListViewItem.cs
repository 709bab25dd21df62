/*
 * List row type for outdoor achievement cards, matched by exact type when the screen builds
 * navigation.
 */
using Sydenor.Backend.Career;
using PeldaRia.UI.ListView;
using Sydenor.UI.Workout.Common;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
  public class OutdoorAchievementsListViewItem : AchievementsListViewItemBase<OutdoorAchievementView>
  {
  }
}
