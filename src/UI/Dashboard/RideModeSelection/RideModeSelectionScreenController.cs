/*
 * Backs the ride-mode screen and the virtual-partner quick setting with backend lookups and screen
 * navigation. It resolves the user and route managers from the IoC container, finds the screen and
 * partner view on its own object, and holds the route id used by its partner actions. It decides
 * time-trial availability from remote settings, checks for a stored personal best, and pushes the
 * settings or partner screens.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard.VirtualPartners;
using Sydenor.UI.Menu.Settings;

namespace Sydenor.UI.Dashboard.RideModeSelection {
  public class RideModeSelectionScreenController : AppScreenController {
    IUserManager userManager;
    RouteManager routeManager;
    RideModeSelectionScreenBase screen;
    VirtualPartnersQuickSettingsView virtualPartnersQuickSettingsView;
    VirtualPartnerManager virtualPartnerManager;

    public int RouteId { get; set; }

    protected override void Awake() {
      base.Awake();
      userManager = IoC.Get<IUserManager>();
      screen = GetComponent<RideModeSelectionScreenBase>();
      virtualPartnersQuickSettingsView = GetComponent<VirtualPartnersQuickSettingsView>();
      virtualPartnerManager = new VirtualPartnerManager(userManager);
      routeManager = IoC.Get<RouteManager>();
    }

    public void ShowSettings() {
      var settingsScreen = SettingsScreenBase.CreateScreen();
      ScreensController.Push(settingsScreen);
    }

    public void UpdateTimeTrialAvailability() {
      // Exact float comparison: time trial is enabled only when the remote reality level is
      // exactly 1, so 0.5 or 0.99 disables it.
      if (!userManager.GetRemoteSettings().RealityLevel.Equals(1f)) {
        screen.DisableTimeTrial();
      }
      else {
        screen.EnableTimeTrial();
      }
    }

    public RouteInfoData GetRouteInfo(int routeId) => routeManager.GetRouteInfo(routeId);

    public async Task<bool> PersonalBestExists(int routeId)
      => await virtualPartnerManager.LoadPersonalBest(routeId, CancellationToken.None) != null;

    public void ShowVirtualPartners() {
      var screen = VirtualPartnersScreenBase.CreateScreen();
      screen.Controller.SelectedRouteId = RouteId;
      // Re-reads the chosen partners for RouteId when the partners screen closes, so the shown
      // count matches the edits.
      screen.Controller.OnScreenClose = UpdateVirtualPartnerCount;
      ScreensController.Push(screen);
    }

    public void UpdateVirtualPartnerCount() {
      var choosenVirtualPartners = virtualPartnerManager.LoadChosenVirtualPartners(RouteId);
      // A null list is shown as zero partners.
      virtualPartnersQuickSettingsView.UpdateVirtualPartnerCount(choosenVirtualPartners?.Count ?? 0);
    }
  }
}
