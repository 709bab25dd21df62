/*
 * Shows status icons in a title bar for Bluetooth and, where supported, ANT+ adapters. Awake
 * attaches DevicesTitleViewController to the same object, and the controller fetches the view and
 * the device set manager in its own Awake. In Start and on every frame, the controller reads both
 * adapter states and pushes them into SetBleState and SetAntState. Each state decides whether an
 * icon is visible and how bright it is.
 */
using System;

using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Util;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Device
{
    public class DevicesTitleView : TitleViewBase
    {
        private const string IconsPathFormat = "Images/Icons/{0}";
        private const string BluetoothIcon = "bluetooth";
        private const string AntPlusIcon = "antplus";

        public UIButton AntPlusButton;
        public UIButton BluetoothButton;

        protected override void Awake()
        {
            base.Awake();

            // The controller finds this view with GetComponent, so both must live on the same
            // GameObject.
            AddComponent<DevicesTitleViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            LeftSideLayout.spacing = StandardMargin;

            BluetoothButton = ButtonFactory.Create(transform, null,
                Resources.Load<Sprite>(string.Format(IconsPathFormat, BluetoothIcon)), ButtonSize.Plain, ButtonStyle.Round);
            BluetoothButton.name = nameof(BluetoothButton);
            BluetoothButton.BackgroundColor = Colors.Clear;
            // Icons are drawn at half the sprite's native size.
            BluetoothButton.Image.Size = BluetoothButton.Image.NativeSize / 2f;
            // Removing the Button and pointer components leaves a non-interactive icon; Unity
            // destroys them after the current frame's update.
            UnityEngine.Object.Destroy(BluetoothButton.GetComponent<Button>()); 
            UnityEngine.Object.Destroy(BluetoothButton.GetComponent<MouseOverPointer>()); 
            AddLeftSideContent(BluetoothButton);

            // When ANT+ is unsupported, AntPlusButton is never created and stays null.
            if (AntDeviceAdapterFactory.AntPlusSupported)
            {
                AntPlusButton = ButtonFactory.Create(transform, null, 
                    Resources.Load<Sprite>(string.Format(IconsPathFormat, AntPlusIcon)), ButtonSize.Plain, ButtonStyle.Round);
                AntPlusButton.name = nameof(AntPlusButton);
                AntPlusButton.BackgroundColor = Colors.Clear;
                AntPlusButton.Image.Size = AntPlusButton.Image.NativeSize / 2f;
                // Starts dimmed until the first state update.
                AntPlusButton.Image.Color = Colors.White25;
                UnityEngine.Object.Destroy(AntPlusButton.GetComponent<Button>()); 
                UnityEngine.Object.Destroy(AntPlusButton.GetComponent<MouseOverPointer>());
                AddLeftSideContent(AntPlusButton);
            }
        }

        public void SetAntState(DeviceAdapterState value)
        {
            // Returns early so a null AntPlusButton is never touched where ANT+ is unsupported.
            if (!AntDeviceAdapterFactory.AntPlusSupported)
            {
                return;
            }
            SetButtonByState(AntPlusButton, value);
        }

        public void SetBleState(DeviceAdapterState value)
        {
            SetButtonByState(BluetoothButton, value);
        }

        private void SetButtonByState(UIButton button, DeviceAdapterState value)
        {
            switch (value)
            {
                // Unavailable hides the icon, NotReady dims it with White25 and On shows it in
                // full white; any other state throws.
                case DeviceAdapterState.Unavailable:
                    button.Image.Active = false;
                    break;
                case DeviceAdapterState.NotReady:
                    button.Image.Active = true;
                    button.Image.Color = Colors.White25;
                    break;
                case DeviceAdapterState.On:
                    button.Image.Active = true;
                    button.Image.Color = Colors.White;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }

    public class DevicesTitleViewController : ViewController
    {
        private Backend.DeviceSet.DeviceSetManager deviceSetManager;
        private DevicesTitleView view;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<DevicesTitleView>();
            // The manager is resolved from the Caliburn.Micro IoC container, not from the scene.
            deviceSetManager = Caliburn.Micro.IoC.Get<Backend.DeviceSet.DeviceSetManager>();
        }

        protected override void Start()
        {
            base.Start();

            view.SetBleState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.BLE));
            view.SetAntState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.ANT));
        }

        /// <summary>
        /// Polls both adapters every frame, so icon changes appear without any event from the
        /// adapter.
        /// </summary>
        protected void Update()
        {
            view.SetBleState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.BLE));
            view.SetAntState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.ANT));
        }
    }
}
