/*
 * Polls the ANT and BLE device adapters at most about twice a second and shows one error flash
 * message naming whichever adapters are off, or hides it when none is. Awake resolves the user
 * manager and takes the first ANT and the first BLE adapter from the main adapter. Update computes
 * a disabled flag for each and picks a show method or HideMessage. The message is built lazily
 * through StatusMessage and dropped on hide, so a later failure builds a fresh one.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.User;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class DeviceAdapterStatusController : MonoBehaviour
    {
        private UIFlashMessage statusMessage;
        private AntDeviceAdapter antDeviceAdapter;
        private BleDeviceAdapter bleDeviceAdapter;
        private IUserManager userManager;
        /// <summary>
        /// Time of the last check; Update compares it with Clock.Now to skip frames until half a
        /// second has passed.
        /// </summary>
        private TimeSpan updateTimestamp;

        private UIFlashMessage StatusMessage
        {
            get
            {
                // Created on first use; the hide button is hidden so the user cannot dismiss it,
                // and it goes away only through HideMessage.
                if (statusMessage == null)
                {
                    statusMessage = FlashMessageFactory.CreateError();
                    statusMessage.HideButton.Hidden = true;
                }

                return statusMessage;
            }
        }

        private void Awake()
        {
            userManager = IoC.Get<IUserManager>();

            var mainDeviceAdapter = IoC.Get<MainDeviceAdapter>();
            // With no matching adapter the field stays null, and Update's null-conditional
            // comparison then counts that adapter as not On.
            antDeviceAdapter = mainDeviceAdapter.GetAdapters(adapter => adapter is AntDeviceAdapter)
                .FirstOrDefault() as AntDeviceAdapter;
            bleDeviceAdapter = mainDeviceAdapter.GetAdapters(adapter => adapter is BleDeviceAdapter)
                .FirstOrDefault() as BleDeviceAdapter;
        }

        private void Update()
        {
            if (Clock.SecondsSince(updateTimestamp) < 0.5)
            {
                return;
            }

            updateTimestamp = Clock.Now;

            // ANT counts as disabled only if the local settings say ANT was ever used; BLE has no
            // such condition. Example: no ANT adapter, AntEverUsed false, BLE Off gives
            // antDisabled false and bleDisabled true, so only the BLE message shows.
            var antDisabled = antDeviceAdapter?.State != DeviceAdapterState.On
                              && userManager.GetLocalSettings().AntEverUsed;
            var bleDisabled = bleDeviceAdapter?.State != DeviceAdapterState.On;

            // The combined case must be tested first, otherwise the single-adapter branches would
            // catch it.
            if (antDisabled && bleDisabled)
            {
                ShowBothFailure();
            }
            else if (antDisabled)
            {
                ShowAntFailure();
            }
            else if (bleDisabled)
            {
                ShowBleFailure();
            }
            else
            {
                HideMessage();
            }
        }

        /// <summary>
        /// Hiding here and in OnDestroy keeps the message from staying on screen after this
        /// component stops updating it.
        /// </summary>
        private void OnDisable()
        {
            HideMessage();
        }

        private void OnDestroy()
        {
            HideMessage();
        }

        private void ShowBothFailure()
        {
            StatusMessage.Text = I18n.Settings.Get("adapterAntBleTurnedOffError");
            StatusMessage.Show();
        }

        private void ShowBleFailure()
        {
            StatusMessage.Text = I18n.Settings.Get("adapterBleTurnedOffError");
            StatusMessage.Show();
        }

        private void ShowAntFailure()
        {
            StatusMessage.Text = I18n.Settings.Get("adapterAntTurnedOffError");
            StatusMessage.Show();
        }

        private void HideMessage()
        {
            // The field is cleared after hiding so StatusMessage creates a new message the next
            // time one is needed.
            if (statusMessage != null)
            {
                statusMessage.Hide();
                statusMessage = null;
            }
        }
    }
}
