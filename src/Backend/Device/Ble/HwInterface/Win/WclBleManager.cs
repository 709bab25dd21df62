using System;
using System.Runtime.InteropServices;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    /// <summary>
    /// Opens the Bluetooth LE radio through the native plugin and reports its status.
    /// </summary>
    internal class WclBleManager : IDisposable
    {
        internal delegate void StatusChangedDelegate(WclBleManager manager, WclBleManagerStatus status);

        public StatusChangedDelegate ManagerStatusChanged { get; set; }

        /// <summary>
        /// The opened radio; zero while the manager is not open.
        /// </summary>
        public IntPtr Radio { get; private set; }

        public bool Active { get; private set; }

        /// <summary>
        /// Opens the radio and reports RadioOn or RadioOff; when no radio can be opened it
        /// reports HardwareNotFound and returns the plugin's error.
        /// </summary>
        public int Open()
        {
            int err = WclBleNative.ManagerOpen(out IntPtr radio);
            WclBleManagerStatus status;
            if (WclBleErrors.IsSuccessCode(err))
            {
                Active = true;
                Radio = radio;
                status = WclBleNative.RadioIsOn(radio) ? WclBleManagerStatus.RadioOn : WclBleManagerStatus.RadioOff;
            }
            else
            {
                status = WclBleManagerStatus.HardwareNotFound;
            }
            ManagerStatusChanged?.Invoke(this, status);
            return err;
        }

        public int Close()
        {
            if (!Active)
            {
                return WclBleErrors.WCL_E_BLE_SUCCESS;
            }
            Active = false;
            Radio = IntPtr.Zero;
            return WclBleNative.ManagerClose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
