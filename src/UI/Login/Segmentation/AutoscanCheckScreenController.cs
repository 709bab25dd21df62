/*
 * Polls the device adapter and passes changes on to the screen it is attached to, and handles the
 * screen's two exits. Awake finds the screen and gets DeviceSetManager from the IoC container.
 * Start polls once and then sends the state to the screen whatever it is. Update polls every frame
 * but calls SetState only when the result changes. Both exit methods close the screen before
 * pushing the next one.
 */
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using PeldaRia.UI;

namespace Sydenor.UI.Login.Segmentation
{
    public class AutoscanCheckScreenController : AppScreenController
    {
        private AutoscanCheckScreenBase screen;
        
        /// <summary>
        /// Only ANT and BLE are checked. Either one being On counts as an adapter being available.
        /// </summary>
        private readonly ConnectionInterface[] interfaces =
        {  
            ConnectionInterface.ANT,
            ConnectionInterface.BLE
        };

        private DeviceSetManager deviceSetManager;

        public bool IsAnyAdapterOn { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<AutoscanCheckScreenBase>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateState();
            // IsAnyAdapterOn starts false. If the first poll also finds every adapter off,
            // UpdateState returns early, so this call is what gives the screen its first state.
            screen.SetState(IsAnyAdapterOn);
        }
        
        protected void Update()
        {
            UpdateState();
        }

        public void StartAutoscan()
        {
            screen.Close();
            var connectionScreen =
                UIScreen.CreateScreen<
                    DeviceAutomaticConnectionScreenBase,
                    DeviceAutomaticConnectionScreenDesktop,
                    DeviceAutomaticConnectionScreenMobile,
                    DeviceAutomaticConnectionScreenDesktop
                >();
            ScreensController.Push(connectionScreen);
        }

        public void StartManualConnection()
        {
            screen.Close();
            ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(BuildConfig.IsLorvavoApp, true));
        }

        private void UpdateState()
        {
            // Any stops at the first interface whose state is On, so BLE is not queried when ANT
            // is on.
            var currentAdapterState = interfaces.Any(i => deviceSetManager.DeviceAdapter.GetState(i) == DeviceAdapterState.On);
            if (IsAnyAdapterOn == currentAdapterState)
            {
                return;
            }

            IsAnyAdapterOn = currentAdapterState;
            screen.SetState(IsAnyAdapterOn);
        }
    }
}
