/*
 * Looks up the ride-mode controller on its own object in Awake and asks it to refresh the
 * virtual-partner count once in Start, by which time that lookup is in place.
 */
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard.VirtualPartners;
using Sydenor.UI.Menu.Settings;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.RideModeSelection {
  public class VirtualPartnersQuickSettingsViewController : ViewController {
    RideModeSelectionScreenController rideModeSelectionController;

    protected override void Awake() {
      base.Awake();
      rideModeSelectionController = GetComponent<RideModeSelectionScreenController>();
    }

    protected override void Start() {
      base.Start();
      rideModeSelectionController.UpdateVirtualPartnerCount();
    }
  }
}
