/*
 * Adds keyboard or controller navigation to the waiting screen. While loading, the selection and
 * default are cleared. When retry is shown, and on Start, the navigation is rebuilt with Quit on
 * the left, Retry on the right and Quit selected by default.
 */
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Dashboard {
  public class MandatoryDataWaitingScreenWithNavigation : MandatoryDataWaitingScreen {
    private UINavigation navigation;

    protected override void Initialize() {
      base.Initialize();

      navigation = this.AddComponent<UINavigation>();
    }

    protected override void Start() {
      base.Start();

      UpdateNavigation();
    }

    public override void ShowLoading() {
      base.ShowLoading();

      navigation.Deselect();
      navigation.Default = null;
    }

    public override void ShowRetry() {
      base.ShowRetry();

      UpdateNavigation();
    }

    private void UpdateNavigation() {
      // Cleared first, so each rebuild starts from an empty set instead of adding the two buttons
      // again.
      navigation.Clear();

      var quit = navigation.Add(errorView.QuitButton.ButtonComponent);
      var retry = navigation.Add(errorView.RetryButton.ButtonComponent);

      quit.Right(retry);
      retry.Left(quit);

      navigation.Default = quit;
      navigation.UpdateTopology();
    }
  }
}
