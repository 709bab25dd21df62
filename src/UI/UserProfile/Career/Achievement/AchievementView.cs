/*
 * Shows one career achievement card on top of the shared card layout and adds a small progress
 * bar. Set switches the card between two looks. A completed achievement gets a surface fill, no
 * border and its unlock date. An unfinished one gets a black fill, a thin border and the progress
 * bar. Set then flags a relayout, and LayoutChildren positions only the pieces that are visible,
 * along the bottom edge.
 */
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine.EventSystems;
using UnityEngine;
using Sydenor.UI.Common;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Settings;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using UnityEngine.Events;
using UnityEngine.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
  public class AchievementView : AchievementViewBase<CareerAchievementData>
  {
    private UIProgressBar progressBar;
    
    protected override void Initialize()
    {
      base.Initialize();
      
      progressBar = Create<UIProgressBar>(transform);
      // The bar is 8 high and uses radius 4 on both background and fill, so both ends come out
      // fully rounded.
      progressBar.Size = new Vector2(85, 8);
      progressBar.SetCornerRadius(4);
      progressBar.FillView.SetCornerRadius(4);
      
      progressBar.BackgroundColor = Colors.Workouts.White24;
      progressBar.FillView.BackgroundColor = Colors.Workouts.Jonquil;  
    }
    
    public override void Set(CareerAchievementData data)
    {
      nameLabel.Text = data.Title;
      logo.Url = data.Badge.Url;
      careerPointsView.Hidden = false;
      careerPointsView.Set(data.CareerPointsReward);
      if (data.IsCompleted())
      {
        foreground.BackgroundColor = Colors.Workouts.Surface;
        BorderWidth = 0;
        
        endDateLabel.Hidden = false;
        endDateLabel.Text = CareerHelper.FormatDate(data.UnlockedAt);
        progressBar.Hidden = true;
      }
      else
      {
        foreground.BackgroundColor = Colors.Workouts.Black;
        BorderWidth = 1;
        BorderColor = Colors.Workouts.White24;

        progressBar.Hidden = false;
        // GetProgress is cast to float for the bar's Value. The bar sits to the right of the
        // points view rather than replacing it.
        progressBar.Value = (float)data.GetProgress();
        
        endDateLabel.Hidden = true;
      }
      // Visibility changed above, so layout must run again to place or skip the date, points and
      // bar.
      NeedsLayoutChildren = true;
    }
    
    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      if (!endDateLabel.Hidden)
      {
        endDateLabel.TrimSize();
        endDateLabel.Bottom = Height - Inset;
        endDateLabel.Right = Width - Inset;      
      }
      if (!careerPointsView.Hidden)
      {
        careerPointsView.TrimSize();
        careerPointsView.Bottom = Height - Inset;
        careerPointsView.Left = Inset;        
      }

      if (!progressBar.Hidden)
      {
        // Set in this class always shows the points view, so its centre has just been positioned
        // above and is valid to align with.
        progressBar.CenterY = careerPointsView.CenterY;
        progressBar.Right = Width - Inset;
      }
    }
  }
}
