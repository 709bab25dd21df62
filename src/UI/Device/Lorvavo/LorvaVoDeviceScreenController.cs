/*
 * Opens the debug screen for a chosen device, handing the device over before the screen is pushed
 * so that its Start finds one set.
 */
using Sydenor.Backend.Device;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;

namespace Sydenor.UI.Device.Lorvavo
{
    public class LorvaVoDeviceScreenController : AppScreenController
    {
        public void NavigateToDebugScreen(BaseDevice device)
        {
            var debugScreen = UIRect.Create<DebugScreen>();
            debugScreen.Controller.SetDevice(device);

            ScreensController.Push(debugScreen);
        }
    }
}
