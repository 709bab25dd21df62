/*
 * Profile panel showing up to six of the most recent achievement badges in one row under a title,
 * with a show-all button. When there are no achievements it shows a no-data message instead.
 * DisplayBadges rebuilds the badge views from scratch. LayoutChildren then uses the current width
 * to decide how many badges fit, how wide each is and how far apart they sit, and deactivates any
 * badge beyond that count.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
  public class AchievementsView : UIView
  {
    public UIButton ShowAllButton { get; private set; }
    
    /// <summary>
    /// Starting panel size. Badge layout is recomputed from the actual Width, so these values only
    /// set the initial size.
    /// </summary>
    private const float ReferenceWidth = 976f;
    private const float ReferenceHeight = 328f;
    private const int ReferenceBadgeSpace = 32;
    private const int SideInset = 48;
    private const int MaxBadgeCount = 6;
    private const int MinBadgeWidth = 100;
    private const int MaxBadgeWidth = 140;
    
    private UILabel titleLabel;
    private NoDataView emptyView;
    private readonly List<AchievementBadgeView> badges = new List<AchievementBadgeView>();

    protected override void Initialize()
    {
      base.Initialize();
      
      Size = new Vector2(ReferenceWidth, ReferenceHeight);
      BackgroundColor = Colors.Workouts.Surface;
      SetCornerRadius(16);
      
      titleLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
      titleLabel.name = "titleLabel";
      titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
      titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
      titleLabel.Alignment = TextAnchor.MiddleLeft;
      titleLabel.Font = Fonts.Workouts.BarlowCondensed500;
      titleLabel.FontSize = 40;
      titleLabel.Color = Colors.Workouts.White;
      titleLabel.Text = I18n.Other.Get("profileAchievementsTitle").ToUpper();
      
      ShowAllButton = ButtonFactory.Workouts.CreateMalachite(transform,
        I18n.Other.Get("profileShowAll"), null, ButtonSize.Small, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
      ShowAllButton.name = "ShowAllButton";
      
      emptyView = Create<NoDataView>(transform);
      emptyView.SetLabel(I18n.Other.Get("noAchievementsLabel"));
      emptyView.name = "emptyView";
      emptyView.Hidden = true;
    }

    public void DisplayBadges(List<ProfileScreenController.AchievementBadgeData> achievements)
    {
      // Old badge objects are destroyed first, so repeated calls never stack badges. A null or
      // empty list shows the empty view and hides the show-all button.
      ClearBadges();
      if (achievements.IsNullOrEmpty())
      {
        SetEmptyState(true);
      }
      else
      {
        SetEmptyState(false);

        // Badges are ordered newest first by Date, and nothing past the sixth is created.
        foreach (var achievement in achievements.OrderByDescending(c => c.Date).Take(MaxBadgeCount))
        {
          var item = Create<AchievementBadgeView>(transform);
          item.Set(achievement.LogoUrl, achievement.Date);
          badges.Add(item);
        }
      }

      NeedsLayoutChildren = true;
    }

    private void ClearBadges()
    {
      foreach (var badge in badges)
      {
        Destroy(badge.gameObject);
      }

      badges.Clear();
    }

    private void SetEmptyState(bool empty)
    {
      emptyView.Hidden = !empty;
      ShowAllButton.Hidden = empty;
    }
    
    private int GetBadgeCount()
    {
      // Each badge is budgeted 152 px, and adding one gap accounts for there being one fewer gap
      // than badges. At the reference width the rect is 976 − 96 = 880, so (880 + 32) / 152 = 6
      // badges. The result is clamped to 1..6.
      return Mathf.Clamp(Mathf.RoundToInt((GetBadgesRectWidth() + ReferenceBadgeSpace) / 152f), 1, MaxBadgeCount);
    }
    
    private float GetBadgeWidth(int columnCount)
    {
      // The width is what remains of the rect after the gaps, shared equally and clamped to
      // 100..140. For 6 columns in 880: (880 − 5 × 32) / 6 = 120.
      return Mathf.Clamp((GetBadgesRectWidth() - (columnCount - 1) * ReferenceBadgeSpace) / columnCount, MinBadgeWidth, MaxBadgeWidth);
    }
    
    private float GetBadgeSpace(int columnCount, float itemWidth)
    {
      if (columnCount <= 1)
      {
        return ReferenceBadgeSpace;
      }
      // The gap is recomputed from the clamped width so the row spans the whole rect. Six badges
      // of 120 in 880 give (880 − 720) / 5 = 32 again.
      return (GetBadgesRectWidth() - columnCount * itemWidth) / (columnCount - 1);
    }

    private float GetBadgesRectWidth()
    {
      return Width - 2 * SideInset; 
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      ShowAllButton.Right = Width - ReferenceBadgeSpace;
      ShowAllButton.Top = ReferenceBadgeSpace;

      titleLabel.TrimSize();
      // The title's width is capped so it stops before the show-all button, and the cap never
      // drops below zero.
      var maxWidth = ShowAllButton.Left - ReferenceBadgeSpace;
      maxWidth = Mathf.Max(0, maxWidth);
      titleLabel.Width = Mathf.Clamp(titleLabel.Width, 0, maxWidth);
      titleLabel.Position = new Vector2(ReferenceBadgeSpace, ReferenceBadgeSpace);
      
      var badgeCount = GetBadgeCount();
      var badgeWidth = GetBadgeWidth(badgeCount);
      var badgeSpace = GetBadgeSpace(badgeCount, badgeWidth);
      float left = SideInset;
      // Badges are centred vertically in the space between the title's bottom and the panel's
      // bottom edge.
      var centerY = (titleLabel.Bottom + Height) / 2f;

      for (var i = 0; i < badges.Count; i++)
      {
        var item = badges[i];
        item.Width = badgeWidth;
        item.TrimHeight();
        item.Left = left;
        item.CenterY = centerY;
        left = item.Right + badgeSpace;
        
        // Badges past the fitted count keep their layout but are deactivated. Since the list is
        // newest first, narrowing the panel drops the oldest ones.
        item.Active = i < badgeCount;
      }

      emptyView.MaxWidth = Width - 2 * SideInset;
      emptyView.TrimSize();
      emptyView.CenterX = Width / 2f;
      emptyView.Top = 112;
    }
  }
}
