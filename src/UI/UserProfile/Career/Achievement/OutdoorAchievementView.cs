/*
 * Outdoor achievement card. For an achievement still in progress, it swaps the badge for a fixed
 * placeholder image, retitles the card as the next achievement and turns off the hover effect.
 * Other achievements look the same as a normal achievement card.
 */
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
  public class OutdoorAchievementView : AchievementView
  {
    private static readonly string AchievementInProgressPolygonUrl = $"{AppConfig.CdnUrl}/career/achievements/badges/outdoor_achievement_in_progress.png";

    public bool ShowsInProgressAchievement { get; private set; }
    public override void Set(CareerAchievementData data)
    {
      base.Set(data);
      // This runs after base.Set, so the placeholder logo, its smaller size and the new title
      // override what the base just set.
      if (data.IsInProgress())
      {
        ShowsInProgressAchievement = true;
        allowsHoverEffect = false;
        logo.Url = AchievementInProgressPolygonUrl;
        logo.Size = new Vector2(130, 148);
        nameLabel.Text = I18n.Other.Get("nextAchievementLabel");
      }
      NeedsLayoutChildren = true;
    }
  }
}
