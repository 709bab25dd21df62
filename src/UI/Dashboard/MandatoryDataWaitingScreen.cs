/*
 * Screen shown while required user data loads. Its controller, added in Awake, switches it between
 * a loading indicator and a full-screen error view whose Retry restarts the load and whose Quit
 * exits the application. The top bar is hidden, and the error view starts hidden.
 */
using Sydenor.UI.Workout.Common;
using Sydenor.Utils;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard {
  public class MandatoryDataWaitingScreen : BaseWorkoutScreen {
    public MandatoryDataWaitingScreenController ScreenController { get; private set; }

    protected MandatoryDataErrorView errorView;

    protected override void Awake() {
      base.Awake();

      // Initialize binds RetryAction to this controller's method, so the controller is created
      // here first.
      ScreenController = this.AddComponent<MandatoryDataWaitingScreenController>();
    }

    protected override void Initialize() {
      base.Initialize();

      topBar.Hidden = true;

      errorView = UIView.Create<MandatoryDataErrorView>(transform);
      errorView.QuitAction = () => ApplicationUtils.Quit(0);
      errorView.RetryAction = ScreenController.LoadMandatoryData;
      errorView.Hidden = true;
    }

    public virtual void ShowLoading() {
      errorView.Hidden = true;
      // The indicator's background is made clear so the screen behind it stays visible.
      ShowLoadingIndicator(I18n.Other.Get("mandatoryDataLoading"));
      if (loadingIndicatorView != null) {
        loadingIndicatorView.BackgroundColor = Colors.Clear;
      }
    }

    public virtual void ShowRetry() {
      HideLoadingIndicator();

      errorView.Hidden = false;
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();
      errorView.Size = Size;
    }
  }
}
