/*
 * List row type for challenge cards; the screen's navigation finds challenge rows by this exact
 * type.
 */
using PeldaRia.UI.ListView;
using PeldaRia.UI;
using Sydenor.Backend.Challenge.Models;
using Sydenor.UI.Workout.Common;

namespace Sydenor.UI.UserProfile.Career.Achievement.Challenge
{
  public class ChallengesListViewItem : AchievementsListViewItemBase<ChallengeView>
  {
  }
}
