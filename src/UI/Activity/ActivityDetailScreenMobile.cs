/*
 * Builds the mobile variant of the activity detail screen by supplying mobile subclasses for each
 * section view, all parented under the scroll view. It swaps in alternative views for career and
 * result data just before the base class fills them, and places the sections side by side in its
 * own layout pass.
 */
using PeldaRia.UI;

using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Activity.Career;
using Sydenor.UI.Common.Title;

using Sydenor.Backend.Activity;

namespace Sydenor.UI.Activity
{
  public class ActivityDetailScreenMobile : ActivityDetailScreenBase
  {
    protected override TitleViewBase CreateTitleView()
    {
      return Create<TitleViewMobile>(ScrollViewTransform);
    }
    
    protected override ActivityInfoViewBase CreateActivityInfoView()
    {
      return Create<ActivityInfoViewMobile>(ScrollViewTransform);
    }
    
    protected override ActivityRouteViewBase CreateRouteView()
    {
      return Create<ActivityRouteViewMobile>(ScrollViewTransform);
    }

    protected override ActivityZonesViewBase CreateZonesView()
    {
      return Create<ActivityZonesViewMobile>(ScrollViewTransform);
    }
  
    protected override ActivityRatingViewBase CreateRatingView()
    {
      return Create<ActivityRatingViewMobile>(ScrollViewTransform);
    }

    protected override ActivityCareerViewBase CreateCareerView()
    {
      return Create<ActivityCareerViewMobile>(ScrollViewTransform);
    }
    
    /// <summary>
    /// When the controller asks for compact views, the regular career view is destroyed and
    /// replaced before the base fills it, so the data lands in the compact view. The type check
    /// keeps repeated calls from rebuilding it, and flagging NeedsLayoutChildren makes the
    /// replacement get positioned.
    /// </summary>
    public override void SetCareer(int ridePoints, int bonusPoints, int coins)
    {
      if (Controller.UseCompactViews && !(careerView is ActivityCareerViewMobileCompact)) {
        UnityEngine.Object.Destroy(careerView.gameObject);
        careerView = Create<ActivityCareerViewMobileCompact>(ScrollViewTransform);
        NeedsLayoutChildren = true;
      }
      base.SetCareer(ridePoints, bonusPoints, coins);
    }
    
    public override void SetMultiLapResult(MultiLapResultData resultData)
    {
      // A new result view is created on every call and assigned before the base method, which then
      // fills whichever view is in resultView.
      resultView = Create<MultiLapResultViewMobile>(ScrollViewTransform);
      base.SetMultiLapResult(resultData);
    }

    public override void SetPowerSavingsResult(PowerSavingsResultData resultData, string title)
    {
      resultView = Create<PowerSavingsResultViewMobile>(ScrollViewTransform);
      base.SetPowerSavingsResult(resultData, title);
    }

    /// <summary>
    /// Only the mobile info view can show the import state; if activityInfo is another type, the
    /// conditional cast makes this call do nothing.
    /// </summary>
    public override void SetUploadState(ActivityUploadState state, string activityId,
      System.Action<string> showTrainingDiaryAction, System.Action reUploadAction)
    {
      (activityInfo as ActivityInfoViewMobile)?.SetImportState(state, activityId, showTrainingDiaryAction, reUploadAction);
    }

    /// <summary>
    /// The base layout runs first so that the sizes and positions read below are current. The order
    /// matters: zones and rating hang off activityInfo, and route hangs off rating. For example, if
    /// activityInfo.Right is 300, rating starts at 320, and route starts 20 past rating's right
    /// edge.
    /// </summary>
    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      activityZones.CenterY = activityInfo.CenterY;
      activityZones.Left = activityInfo.Right + 20.0f;

      ratingView.Bottom = activityInfo.Bottom;
      ratingView.Left = activityInfo.Right + 20.0f;

      routeView.CenterY = ratingView.CenterY;
      routeView.Left = ratingView.Right + 20.0f;

      careerView.Top = title.GetHeight();
      // A result view exists only after SetMultiLapResult or SetPowerSavingsResult, so it is
      // placed beside the career view only then.
      if (resultView != null) {
        resultView.CenterY = careerView.CenterY;
        resultView.Left = careerView.Right + 20.0f;
      }

      liveSegmentsView.Left = activityInfo.Left;
      liveSegmentsView.Top = activityInfo.Bottom + 20.0f;
    }
  }
}
