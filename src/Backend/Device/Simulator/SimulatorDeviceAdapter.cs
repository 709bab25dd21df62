using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Simulator
{
    /// <summary>
    /// Offers the simulated trainer, so rides can run with no hardware. The adapter is On only
    /// while simulators are turned on in the settings; a scan then finds the simulated trainer.
    /// </summary>
    public class SimulatorDeviceAdapter : DeviceAdapter
    {
        /// <summary>
        /// The one simulated device: a controllable trainer with power, cadence, speed and heart
        /// rate.
        /// </summary>
        public static DeviceInfo TrainerInfo { get; } = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.Simulator, "SimulatorTrainer")
            .Name("Simulator")
            .Manufacturer("Sydenor")
            .AddAttributes(new[] { SydenorAttribute.Power, SydenorAttribute.Cadence, SydenorAttribute.Speed, SydenorAttribute.HeartRate })
            .AddSourceTypes(DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence | DeviceSourceType.HeartRate | DeviceSourceType.CyclingControllable)
            .Build();

        public SimulatorDeviceAdapter(IDeviceEnvironment settings, IEventAggregator messenger = null) : base(settings, messenger)
        {
            State = DeviceAdapterState.NotReady;
        }

        protected override ConnectionInterface Interface => ConnectionInterface.Simulator;

        public void TurnOn()
        {
            CheckDisposed();
            State = DeviceAdapterState.On;
        }

        public void TurnOff()
        {
            CheckDisposed();
            State = DeviceAdapterState.NotReady;
        }

        /// <summary>
        /// Null for devices of other interfaces and while the adapter is turned off; a device that
        /// exists already is returned again.
        /// </summary>
        public override BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            CheckDisposed();

            if (deviceInfo == null)
            {
                throw new ArgumentNullException(nameof(deviceInfo));
            }

            if (deviceInfo.Interface != Interface || State != DeviceAdapterState.On)
            {
                return null;
            }

            if (IsDeviceCreated(deviceInfo))
            {
                return DevicesInternal[deviceInfo.Address];
            }

            var device = new SimulatorDevice(deviceInfo, EnvironmentSettings, messenger);
            DevicesInternal = new Dictionary<string, BaseDevice>(DevicesInternal) { { device.Address, device } };
            return device;
        }

        protected override bool StartScanInternal()
        {
            DiscoveredDevicesInternal[TrainerInfo.Address] = TrainerInfo;
            PublishDiscoveredDeviceMessage(TrainerInfo);
            return true;
        }

        protected override void StopScanInternal()
        {
        }

        /// <summary>
        /// There is no radio link, so there is never a signal strength.
        /// </summary>
        public override SignalStrength SignalStrength(string deviceAddress)
        {
            return null;
        }

        protected override void DoDisposeManaged()
        {
            Reset();
            base.DoDisposeManaged();
        }
    }
}
