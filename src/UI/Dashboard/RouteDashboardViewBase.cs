/*
 * Abstract base for the route dashboard. In Awake it adds its own controller and sends a display
 * analytics event. In Initialize it builds a start button and the tiles: route detail, then
 * workouts or instant rides depending on the controller's flag, upcoming events, and a challenges
 * view supplied by each subclass. In Start it sends instant group ride requests from the tiles to
 * the parent dashboard screen's controller. Layout keeps the start button clear of the screen's
 * switch holder.
 */
using Caliburn.Micro;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.DashboardTile;
using Sydenor.UI.Dashboard.InstantRides;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.UpcomingEvents;
using Sydenor.UI.Dashboard.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using System.Collections.Generic;

namespace Sydenor.UI.Dashboard {
  public abstract class RouteDashboardViewBase : UIView {
    public RouteTileView RouteDetailView { get; private set; }
    public ChallengesViewBase ChallengesView { get; protected set; }
    public InstantRidesTileView InstantRidesView { get; protected set; }
    public UpcomingEventsViewBase UpcomingEventsView { get; private set; }
    public WorkoutTileView WorkoutsView { get; private set; }
    public UIButton StartButton { get; protected set; }
    public RouteDashboardViewController Controller { get; private set; }
    public bool ShowWorkoutTile => Controller.ShowWorkoutTile;

    protected override void Awake() {
      base.Awake();

      // Initialize reads Controller when it builds the tiles, so the controller is added here
      // first.
      Controller = this.AddComponent<RouteDashboardViewController>();

      this
        .GetAnalytics()
        .GetElementDisplayEvent("RouteDashboardView")
        .SendAsync()
        .AsyncCall(null, null, "Awake");
    }

    protected override void Initialize() {
      base.Initialize();

      RaycastTarget = false;

      StartButton = ButtonFactory.CreateGreen(transform, I18n.Dashboard.Get("startButton"), null,
        size: ButtonSize.Large, style: ButtonStyle.Plain);
      StartButton.MinWidth = 200f;
      StartButton.MaxWidth = 400f;
      StartButton.LeftInset = 35f;
      StartButton.RightInset = 35f;
      StartButton.name = "StartButton";

      // PrepareTileLayout is a hook that runs before any tile exists; the base version does
      // nothing.
      PrepareTileLayout();
      CreateTiles();
    }

    protected override void Start() {
      base.Start();
      
      var screen = GetComponentInParent<DashboardScreenBase>();
      
      // Only one of InstantRidesView and WorkoutsView is created, so this hook is set only when
      // the instant rides tile exists. The upcoming events tile is always created.
      if (InstantRidesView) {
        InstantRidesView.StartInstantGroupRide = (InstantRideInfoData instantGroupRideData) => {
          (screen.GetController() as DashboardScreenController).StartInstantGroup(instantGroupRideData);
        };
      }

      UpcomingEventsView.StartInstantGroupRide = (InstantRideInfoData instantGroupRideData) => {
        (screen.GetController() as DashboardScreenController).StartInstantGroup(instantGroupRideData);
      };
    }

    abstract protected void CreateChallengesView();

    protected virtual void PrepareTileLayout() { }

    protected virtual List<DashboardTileView> CreateTiles() {
      var tiles = new List<DashboardTileView> {
        CreateRouteDetailView()
      };

      // One of the two properties stays null: with ShowWorkoutTile on, InstantRidesView is null,
      // otherwise WorkoutsView is null.
      tiles.Add(Controller.ShowWorkoutTile ? CreateWorkoutsView() : CreateInstantRidesView());

      tiles.Add(CreateUpcomingEventsView());

      // The challenges view is not added to the returned list, so code that walks the list, such
      // as the desktop sizing, leaves it out.
      CreateChallengesView();

      return tiles;
    }

    private DashboardTileView CreateRouteDetailView() {
      return RouteDetailView = RouteTileView.Create(transform, Controller.TrialRouteDetail);
    }

    private DashboardTileView CreateUpcomingEventsView() {
      return UpcomingEventsView = UIView.Create<UpcomingEventsViewBase>(transform);
    }

    private DashboardTileView CreateInstantRidesView() {
      return InstantRidesView = UIView.Create<InstantRidesTileView>(transform, "InstantRidesView");
    }

    private DashboardTileView CreateWorkoutsView() {
      return WorkoutsView = UIView.Create<WorkoutTileView>(transform, "WorkoutsView");
    }

    public virtual void UpdateView() {
      UpcomingEventsView.ReloadCurrentTab();
    }

    public void UpdateOnScreenAppear() {
      // WorkoutsView is null when the workout tile flag is off.
      if (WorkoutsView != null) {
        WorkoutsView.ReloadCurrentTab();
      }
    }

    public void RefreshView() {
      RouteDetailView.Refresh(true);
    }

    public void RefreshChallengeView() {
      if (ChallengesView != null) {
        ChallengesView.Controller.UpdateChallenges();
      }
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();

      StartButton.SetPreferredWidth();
      StartButton.Layout(0.5f, 1f, 0.5f, 1f, 0f, 0f, 0f, 10f);

      var screen = GetComponentInParent<DashboardScreenBase>();
      // When the workout button is active and the start button's right edge comes within 20 units
      // of the switch holder, the right edge is pulled back. For example, with the holder's Left
      // at 600, a Right of 590 becomes 580.
      if (screen && screen.WorkoutButton && screen.WorkoutButton.Active &&
          StartButton.Right > screen.WorkoutsEventsRouteSwitchHolder.Left - 20) {
        StartButton.Right = screen.WorkoutsEventsRouteSwitchHolder.Left - 20;
      }
    }
  }
}
