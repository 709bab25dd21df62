/*
 * Backs the route dashboard view. It reads the workout-tile feature flag once in Awake, reports
 * trial status from the user's subscription, and handles route selection messages. Each selection
 * gets the route info, fetching fresh route detail when RouteManager has none, and stores the
 * chosen route id in user settings when the message is persistent. Selections run one after
 * another through routeSelectionHandler. After a challenges refresh, it restores the desktop
 * challenges page from LastChallengeScrolledPage.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Common;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.DashboardTile;
using Sydenor.UI.Dashboard.InstantRides;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.UpcomingEvents;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard {
  public class RouteDashboardViewController : ViewController, IHandle<RouteSelectedMessage>, IHandle<ChallengesRefreshedMessage> {
    private const string RouteHandlerCancellationSourceId = "RouteDashboardViewController.route-handler";
    private RouteManager routeManager;
    private IUserManager userManager;
    private IUserSubscriptionManager userSubscriptionManager;
    private ICancellationManager cancellationManager;
    private Task routeSelectionHandler;
    /// <summary>
    /// The desktop view writes this when its page changes and reads it when it is created and after
    /// each challenges refresh.
    /// </summary>
    public int LastChallengeScrolledPage { get; set; }
    public bool TrialRouteDetail => HasTrial;
    public bool ShowWorkoutTile { get; private set; }
    private bool HasTrial => userSubscriptionManager.UserSubscription?.IsTrialActive ?? false;

    private RouteDashboardViewBase view;
    private FeatureManager featureManager;

    protected override void Awake() {
      base.Awake();

      routeManager = IoC.Get<RouteManager>();
      userManager = IoC.Get<IUserManager>();
      cancellationManager = IoC.Get<ICancellationManager>();
      userSubscriptionManager = IoC.Get<IUserSubscriptionManager>();
      featureManager = IoC.Get<FeatureManager>();

      view = GetComponent<RouteDashboardViewBase>();
      ShowWorkoutTile = featureManager.HasFlag(FeatureFlag.WorkoutTile);
    }

    private async Task HandleSelectedRouteAsync(int newRouteId, CancellationToken ct, bool persistent = true) {
      if (ct.IsCancellationRequested) {
        return;
      }

      try {
        log.Info($"[Thread: {Thread.CurrentThread.ManagedThreadId}] - Handle selected route {newRouteId} - start");

        var routeInfo = routeManager.GetRouteInfo(newRouteId);
        if (routeInfo == null) {
          // The start button and route detail are disabled during the fetch. The finally block
          // turns them back on when the try block exits, including after cancellation or an error.
          view.StartButton.Interactable = false;
          view.RouteDetailView.SetInteractable(false);

          // The fetch uses CancellationToken.None, so it runs to the end even after a newer
          // selection cancels ct. Cancellation is only checked once it returns.
          var routeDetail = await routeManager.GetFreshRouteDetailAsync(newRouteId, CancellationToken.None);

          // Stops if the component was destroyed while the fetch was awaited.
          if (IsDestroyed) return;

          if (routeDetail != null) {
            routeInfo = routeDetail.RouteInfo;
          } else {
            log.Warn($"[Thread: {Thread.CurrentThread.ManagedThreadId}] - Route info for selected route {newRouteId} not downloaded properly.");
          }
        }

        ct.ThrowIfCancellationRequested();

        if (routeInfo == null) {
          return;
        }

        if (persistent) {
          // The callback returns false when the stored id already matches. Otherwise it sets the
          // new id and returns true.
          userManager.SaveIf(s => {
            if (newRouteId == s.GetSelectedRouteId()) {
              return false;
            }

            s.SetSelectedRouteId(newRouteId);
            return true;
          });
        }

        ct.ThrowIfCancellationRequested();
      } catch (OperationCanceledException ex) {
        log.Info(ex, $"Route {newRouteId} selection handling canceled.");
      } catch (Exception ex) {
        log.Error(ex, $"Route {newRouteId} selection handling failed. E: {ex.Message}");
      } finally {
        view.StartButton.Interactable = true;
        view.RouteDetailView.SetInteractable(true);
      }
    }

    void IHandle<RouteSelectedMessage>.Handle(RouteSelectedMessage message) {
      if (IsDestroyed) {
        return;
      }

      // A new handler starts directly only when none exists or the last one ran to completion. Any
      // other status, including one still running, takes the else branch.
      if (routeSelectionHandler == null || routeSelectionHandler.Status == TaskStatus.RanToCompletion) {
        routeSelectionHandler = 
          HandleSelectedRouteAsync(message.RouteId, cancellationManager.GetCustomChildUserOperationToken(RouteHandlerCancellationSourceId), message.Persistent);
      } else {
        // The running handler's token is cancelled first. The token for the next handler is
        // fetched only when the continuation runs, after the previous handler has ended.
        cancellationManager.CancelCustomChildUserToken(RouteHandlerCancellationSourceId, true);
        // ContinueWith wraps the async handler, so it is unwrapped and routeSelectionHandler
        // finishes when the new handler completes.
        routeSelectionHandler = routeSelectionHandler.ContinueWith(task => 
          HandleSelectedRouteAsync(message.RouteId, cancellationManager.GetCustomChildUserOperationToken(RouteHandlerCancellationSourceId), message.Persistent), 
            TaskContinuationOptions.ExecuteSynchronously).Unwrap();
      }
    }

    void IHandle<ChallengesRefreshedMessage>.Handle(ChallengesRefreshedMessage message) {
      // Only the desktop challenges view takes the stored page; for other variants the message has
      // no effect.
      if (view.ChallengesView is ChallengesViewDesktop challengesView) {
        challengesView.RequestPageScroll = LastChallengeScrolledPage;
      }
    }
  }
}
