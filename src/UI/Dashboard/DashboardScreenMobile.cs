/*
 * Mobile dashboard screen that keeps one dashboard view inside Content and swaps it between the
 * online-races dashboard and the route dashboard. Each Show call runs the base version first, then
 * destroys the current first child of Content, builds the new view and links its controller to the
 * screen's controller. When challenge data on the route dashboard changes, a coroutine refreshes
 * the mobile preview over two frames and then asks for a relayout.
 */
using System.Collections;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dashboard.Tutorial;
using Sydenor.UI.Dialog.Marketing;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Dashboard {
  public class DashboardScreenMobile : DashboardScreenBase {
    protected override TutorialViewBase CreateTutorialView() {
      return UIRect.Create<TutorialViewMobile>(transform);
    }

    public override EventsDashboardViewBase GetOnlineRacesDashboardView() {
      return Content.GetComponentInChildren<OnlineRacesDashboardViewMobile>();
    }

    public override void ShowEventDashboard() {
      base.ShowEventDashboard();

      // Only child 0 is destroyed, and Unity's Destroy takes effect at the end of the frame, so
      // the old view still exists until then.
      CheckClearContent();

      var onlineRacesDashboard = UIRect.Create<OnlineRacesDashboardViewMobile>(Content.transform);

      // The link goes both ways: the screen controller holds the races controller, and the races
      // controller points back to the screen controller.
      Controller.OnlineRacesDashboardViewController = onlineRacesDashboard.Controller;
      onlineRacesDashboard.Controller.DashboardController = Controller;

      onlineRacesDashboard.transform.localPosition = Vector3.zero;

      onlineRacesDashboard.EventDetailView.ShowStartList = Controller.ShowStartList;

      // The time of this refresh attempt is stored on the shared controller, read after the view
      // is fully wired.
      Controller.LastRefreshOnlineRacesAttempt = Clock.Now;
    }

    public void ResetRouteDashboardScroll() {
      var routeDashboardView = GetComponentInChildren<RouteDashboardViewMobile>();

      // Does nothing when Content holds no route dashboard, for example while the online-races
      // view is shown.
      if (routeDashboardView == null) return;

      routeDashboardView.ResetScroll();
    }

    public override void ShowRouteDashboard(bool immediate = false) {
      base.ShowRouteDashboard(immediate);

      CheckClearContent();

      var routeDashboard = UIRect.Create<RouteDashboardViewMobile>(Content.transform);
      ConnectRouteDashboardController(routeDashboard);
    }

    protected override void ConnectRouteDashboardController(RouteDashboardViewBase routeDashboard) {
      base.ConnectRouteDashboardController(routeDashboard);
      ConnectChallengesToController(routeDashboard);
    }

    protected override void ConnectChallengesToController(RouteDashboardViewBase routeDashboard) {
      routeDashboard.ChallengesView.StartTrialChallenge = Controller.StartTrialChallenge;
      routeDashboard.ChallengesView.DataChanged = () => {
        // Relayout is flagged only when the route dashboard is the controller's current view or no
        // view is current. The preview coroutine starts in either case.
        if (Controller.View.CurrentView == routeDashboard.transform || Controller.View.CurrentView == null) {
          routeDashboard.NeedsLayoutChildren = true;
        }

        StartCoroutine(UpdateMobilePreview());
      };
    }

    private IEnumerator UpdateMobilePreview() {
      var routeDashboard = Content.GetComponentInChildren<RouteDashboardViewMobile>();
      if (routeDashboard == null) {
        yield break;
      }

      // The preview update starts one frame after the data change. StartCoroutine runs
      // UpdatePreview up to its first yield at once, and relayout is flagged one frame after that.
      yield return null;

      StartCoroutine(routeDashboard.UpdatePreview());

      yield return null;

      routeDashboard.NeedsLayoutChildren = true;
    }

    private void CheckClearContent() {
      if (Content.transform.childCount > 0) {
        Destroy(Content.transform.GetChild(0).gameObject);
      }
    }

    protected override void Initialize() {
      base.Initialize();
      // The button becomes a 66x66 circle, since its corner radius is half the width (33). Its
      // 33x33 icon is centred in LayoutChildren.
      menuButton.Size = new Vector2(66, 66);
      menuButton.SetCornerRadius(menuButton.Width / 2f);
      menuButton.Image.Size = new Vector2(33, 33);
      NeedsLayoutChildren = true;
    }

    protected override void LayoutChildren() {
      // Content is sized to the screen before the base layout runs, so children laid out there see
      // the current size.
      Content.Size = Size;
      base.LayoutChildren();
      menuButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
    }

    protected override MarketingDialogBase CreateMarketingDialog() {
      return UIRect.Create<MarketingDialogMobile>();
    }
  }
}
