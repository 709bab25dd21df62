/*
 * Builds the ride-mode picker: a title bar with a settings button, two clickable cards for free
 * training and time trial, and a quick-settings panel along the bottom. A controller component
 * added in Awake supplies route data, the personal-best check and the time-trial availability
 * rule. Set fills the cards, wires each one to close the screen and then run the caller's start
 * action, and passes the route to the quick-settings panel. Subclasses adjust the layout and add
 * navigation.
 */
using System;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using Sydenor.UI.Menu.Settings;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection {
  public class RideModeSelectionScreenBase : BaseScreen {
    const string TrainingIconCycling = "Images/Icons/icon_ride_mode_training";
    const string TimeTrialIcon = "Images/Icons/icon_ride_mode_tt";

    RideModeSelectionScreenController controller;

    protected TitleViewBase title;
    protected RideModeSelectionView trainingView;
    protected RideModeSelectionView timeTrialView;
    protected QuickSettingsView quickSettingsView;
    Action timeTrialAvailabilityAction;
    protected UIButton settingsButton;

    protected override void Awake() {
      controller = AddComponent<RideModeSelectionScreenController>();
      // Cached once, so every Set call hands the quick-settings panel the same delegate, which
      // defers to the controller's reality-level check.
      timeTrialAvailabilityAction = () => controller.UpdateTimeTrialAvailability();
    }

    protected override void Initialize() {
      base.Initialize();
      CreateBackgroundImage();
      CloseOnEscape = true;

      title = UIRect.Create<TitleViewBase>(transform);
      title.CloseButtonAction = Close;

      settingsButton = ButtonFactory.CreateWithBorder(transform, I18n.Other.Get("menuSettings"));
      settingsButton.name = "settingsButton";
      settingsButton.OnClick.AddListener(controller.ShowSettings);

      trainingView = UIRect.Create<RideModeSelectionView>(transform);
      trainingView.name = "trainingView";

      timeTrialView = UIRect.Create<RideModeSelectionView>(transform);
      timeTrialView.name = "timeTrialView";

      title.AddLeftSideContent(settingsButton);

      quickSettingsView = UIRect.Create<QuickSettingsView>(transform);
      quickSettingsView.name = "quickSettingsView";
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();
      title.Width = Width;
      title.CenterX = Width / 2;
      title.Top = 0;
      
      // The cards sit either side of the centre line with a 24-unit gap; at width 1920 the
      // training card ends at 948 and the time-trial card starts at 972.
      trainingView.Right = Width / 2 - 12;
      trainingView.Top = 120;

      timeTrialView.Left = Width / 2 + 12;
      timeTrialView.Top = 120;

      quickSettingsView.Size = new Vector2(Width, 240);
      quickSettingsView.Bottom = Bottom;
      quickSettingsView.CenterX = Width / 2;
    }

    public virtual void Set(Action startTrainingAction, Action startTimeTrialAction, int routeId) {
      // Stored first because the controller's virtual-partner actions read RouteId instead of
      // taking the route as an argument.
      controller.RouteId = routeId;

      title.SetTitle(I18n.Dashboard.Get("selectRideMode"));

      trainingView.Set(Resources.Load<Sprite>(TrainingIconCycling), I18n.Dashboard.Get("trainingTypeJustRide"), I18n.Dashboard.Get("trainingTypeTrainingDescription"));
      trainingView.OnClick.AddListener(() => {
        // Close runs before the caller's action; a null action only closes the screen.
        Close();
        startTrainingAction?.Invoke();
      });

      timeTrialView.Set(Resources.Load<Sprite>(TimeTrialIcon), I18n.Dashboard.Get("trainingTypeTimeTrial"), I18n.Dashboard.Get("trainingTypeTimeTrialDescription"));
      timeTrialView.OnClick.AddListener(() => {
        Close();
        startTimeTrialAction?.Invoke();
      });

      RouteInfoData routeInfo = controller.GetRouteInfo(routeId);
      // A route with no cached info is only logged, and the panel then treats the route as not AR.
      if (routeInfo == null) {
        log.Warn($"Route info for route {routeId} is not cached.");
      }
      
      quickSettingsView.Set(routeId, routeInfo?.IsAr ?? false, timeTrialAvailabilityAction);
      CheckPRExistence(routeId);
    }

    public void EnableTimeTrial() => timeTrialView.Enable(I18n.Dashboard.Get("trainingTypeTimeTrialDescription"));

    public void DisableTimeTrial() => timeTrialView.Disable(I18n.Dashboard.Get("timeTrialNotAvailableMessage"));

    /// <summary>
    /// Set does not await this, so it returns before the lookup finishes; the PR option is shown or
    /// hidden only once the personal-best load completes.
    /// </summary>
    async void CheckPRExistence(int routeId) {
      bool exists = await controller.PersonalBestExists(routeId);
      quickSettingsView.ShowPROption(exists);
    }
  }
}
