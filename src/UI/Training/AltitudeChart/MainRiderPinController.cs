/*
 * Gives the main rider pin the user's unit system and UI scale through the user manager resolved
 * in Awake. It also carries the callback the pin calls with distance deltas while it is being
 * moved from keyboard or gamepad.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPinController : ViewController
    {
        private IUserManager userManager;

        public UnitSystem UnitSystem => userManager.GetUser().UnitSystem;
        public float UiScale => userManager.GetLocalSettings().UIScale;

        public Action<float> PerformDistanceChangeAction { get; set; }

        protected override void Awake()
        {
            base.Awake();

            userManager = IoC.Get<IUserManager>();
        }
    }
}
