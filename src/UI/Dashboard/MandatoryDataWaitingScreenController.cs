/*
 * Loads mandatory user data on Start and keeps the waiting screen up for at least two seconds by
 * awaiting the load together with a delay. On failure the screen switches to retry. On success
 * MandatoryDataRetrieved fires and is then cleared, so a later successful retry cannot call it
 * again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Dashboard {
  public class MandatoryDataWaitingScreenController : AppScreenController {
    private static readonly TimeSpan ScreenMinDuration = TimeSpan.FromSeconds(2d);
    private MandatoryDataWaitingScreen screen;
    private UserContainer userContainer;

    public Action<bool> MandatoryDataRetrieved { get; set; }

    protected override void Awake() {
      base.Awake();
      screen = GetComponent<MandatoryDataWaitingScreen>();

      userContainer = IoC.Get<UserContainer>();
    }

    protected override void Start() {
      base.Start();

      LoadMandatoryData();
    }

    public void LoadMandatoryData() {
      InitMandatoryData().AsyncCall(null, null, "LoadMandatoryData");
    }

    private async Task InitMandatoryData() {
      screen.ShowLoading();

      var ready = userContainer.MandatoryDataInit(CancellationToken.None);

      // Both tasks must finish: a load of 0.5s still shows the screen for 2s, while a 5s load
      // shows it for 5s.
      await Task.WhenAll(
        ready,
        Task.Delay(ScreenMinDuration)
      );

      // ready has completed, so reading Result does not block. If the load faulted, the await on
      // WhenAll has already thrown.
      if (!ready.Result) {
        screen.ShowRetry();
        return;
      }

      MandatoryDataRetrieved?.Invoke(ready.Result);
      MandatoryDataRetrieved = null;
    }
  }
}
