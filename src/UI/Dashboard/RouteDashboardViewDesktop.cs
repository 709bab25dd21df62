/*
 * Desktop route dashboard sized to half its parent's width and its full height. It lays out the
 * route detail, challenges, workout or instant rides, and upcoming events tiles at fixed sizes:
 * 447x225 for route detail, 447x207 for the other tiles in the list, and 447x257 for challenges.
 * The challenges page is kept on the controller so it survives the view being rebuilt.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.DashboardTile;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard {
  public class RouteDashboardViewDesktop : RouteDashboardViewBase {
    private readonly Vector2 upperTileSize = new Vector2(447, 225);
    private readonly Vector2 lowerTileSize = new Vector2(447, 207);

    protected override List<DashboardTileView> CreateTiles() {
      var tiles = base.CreateTiles();

      // Route detail gets the taller upper size. The workouts or instant rides tile and upcoming
      // events get the lower size.
      tiles.ForEach(tile => { tile.SetSizeByVisibleTile(tile is RouteDetail.RouteTileView ? upperTileSize : lowerTileSize); });

      return tiles;
    }

    /// <summary>
    /// Hides the base property with a desktop-typed version that casts the base value. The setter
    /// stores into the base, so base code sees the same object.
    /// </summary>
    public new ChallengesViewDesktop ChallengesView {
      get => (ChallengesViewDesktop) base.ChallengesView;
      private set => base.ChallengesView = value;
    }

    protected override void CreateChallengesView() {
      ChallengesView = UIView.Create<ChallengesViewDesktop>(transform);
      // Restores the page saved on the controller, and every page change is written back, so a
      // recreated view opens on the last page.
      ChallengesView.RequestPageScroll = Controller.LastChallengeScrolledPage;
      ChallengesView.PageView.OnCurrentPageChanged.AddListener((_) => {
        Controller.LastChallengeScrolledPage = ChallengesView.PageView.CurrentPage;
      });

      ChallengesView.Size = new Vector2(447, 257);

      NeedsLayoutChildren = true;
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();

      Size = new Vector2(ParentSize.x / 2f, ParentSize.y);
      Layout();

      RouteDetailView.Layout(0.5f, 0.5f, 1, 1, 0, 0, 20, -39);
      ChallengesView.Layout(0.5f, 0.5f, 0, 1, 20, 0, 0, 4);

      // Only the tile created for this flag exists; the other property is null here.
      if (Controller.ShowWorkoutTile) {
        WorkoutsView.Layout(0.5f, 0.5f, 1, 0, 0, 74, 20, 0);
      } else {
        InstantRidesView.Layout(0.5f, 0.5f, 1, 0, 0, 74, 20, 0);
      }

      UpcomingEventsView.Layout(0.5f, 0.5f, 0, 0, 20, 74, 0, 0);
    }
  }
}
