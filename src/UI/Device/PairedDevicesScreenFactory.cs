using Sydenor.UI.Device.Cycling;
using Sydenor.UI.Device.Lorvavo;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device {
    public static class PairedDevicesScreenFactory {
        /// <summary>
        /// The Lorvavo app gets its own device screen, and the first-ride flag is ignored for it.
        /// </summary>
        public static UIScreen CreateScreen(bool isLorvavoApp, bool firstRide = false) {
            if (isLorvavoApp) {
                return UIRect.Create<LorvaVoDeviceScreen>();
            }

            var screen = CyclingPairedDevicesScreenBase.CreateScreen();
            screen.SetFirstRide(firstRide);

            return screen;
        }
    }
}
