/*
 * Shows the virtual-partner setting as a caption above a rounded black pill that holds the partner
 * count and an edit button. The view adds its own ride-mode controller in Awake. That controller
 * sits on the same object, finds this view and writes counts back into it. Set gives the
 * controller the route, refreshes the count through it, and wires the edit button to open the
 * partner screen, whose closing triggers another refresh.
 */
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.RideModeSelection {
  public class VirtualPartnersQuickSettingsView : UIView {
    UILabel virtualPartnersLabel;
    UIView pillBackground;
    UILabel virtualPartnersValueLabel;

    public UIButton EditButton { get; private set; }
    RideModeSelectionScreenController rideModeSelectionScreenController;

    protected override void Awake() {
      base.Awake();
      rideModeSelectionScreenController = AddComponent<RideModeSelectionScreenController>();
    }

    protected override void Initialize() {
      base.Initialize();

      virtualPartnersLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
      virtualPartnersLabel.name = "virtualPartnersLabel";
      virtualPartnersLabel.Color = Colors.White;
      virtualPartnersLabel.Text = I18n.Dashboard.Get("quickSettingsVirtualPartnersTitle");

      pillBackground = UIRect.Create<UIView>(transform, "pillBackground");
      pillBackground.Height = 48;
      pillBackground.BackgroundColor = Colors.Black;
      // A radius of half the 48-unit height rounds the ends fully into a pill.
      pillBackground.SetCornerRadius(pillBackground.Height / 2);

      virtualPartnersValueLabel = LabelFactory.Create(pillBackground.transform, 16, FontTypeFace.Proportional);
      virtualPartnersValueLabel.name = "virtualPartnersValueLabel";
      virtualPartnersValueLabel.Color = Colors.White;
      virtualPartnersValueLabel.Text = "0";

      EditButton = ButtonFactory.CreateDarkGray(pillBackground.transform, I18n.Dashboard.Get("editButton"));
      EditButton.name = "EditButton";
      EditButton.Height = 34;
      EditButton.MinWidth = 71;
      EditButton.LeftInset = 20;
      EditButton.RightInset = 20;
      EditButton.SetCornerRadius(EditButton.Height / 2);
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();
      virtualPartnersLabel.TrimSize();
      virtualPartnersValueLabel.TrimSize();
      
      pillBackground.Top = virtualPartnersLabel.Bottom + 8;
      pillBackground.Width = Width;
      
      virtualPartnersValueLabel.CenterY = pillBackground.Height / 2;
      virtualPartnersValueLabel.Left = 24;
      
      EditButton.Label.TrimSize();
      EditButton.SetPreferredWidth();
      // Top and right offsets of 7 centre the 34-high button vertically in the 48-high pill: 7 +
      // 34 + 7 = 48.
      EditButton.Top = 7;
      EditButton.Right = pillBackground.Right - 7;
    }

    public void UpdateVirtualPartnerCount(int count) {
      // Any chosen partner switches the label from edit to change; relayout follows because the
      // button's preferred width depends on its text.
      EditButton.Text = count > 0 ? I18n.Dashboard.Get("changeButton") : I18n.Dashboard.Get("editButton");
      virtualPartnersValueLabel.Text = count.ToString();
      NeedsLayoutChildren = true;
    }

    /// <summary>
    /// Each call replaces the click listener, so repeated calls still open the partners screen once
    /// per click.
    /// </summary>
    public void Set(int selectedRouteId) {
      // Set before the refresh, because UpdateVirtualPartnerCount loads partners for the stored
      // route.
      rideModeSelectionScreenController.RouteId = selectedRouteId;
      rideModeSelectionScreenController.UpdateVirtualPartnerCount();
      EditButton.OnClick.RemoveListener(rideModeSelectionScreenController.ShowVirtualPartners);
      EditButton.OnClick.AddListener(rideModeSelectionScreenController.ShowVirtualPartners);
    }
  }
}
