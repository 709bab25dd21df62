/*
 * Drives one BLE peripheral through a chain of callbacks. The constructor subscribes to adapter
 * events and calls Connect, whose callback starts service discovery. That callback builds a
 * service object for each known service and asks it to discover characteristics. Service state
 * callbacks then set ConnectionStatus and refresh the device info, and sample callbacks fill the
 * latest-value map. A disconnect or Bluetooth turning off releases the services. Once the status
 * is Released, every callback returns early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Rsc;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.Tacx;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device.Ble
{
    /// <summary>
    /// A BLE peripheral: it connects, discovers the services the app knows and runs one service
    /// object for each. For every attribute the samples of the preferred service are passed on
    /// (the order of <see cref="BleApiPriorities"/>), and commands go to the preferred controllable
    /// service that supports them. The device counts as connected while any service is ready.
    /// </summary>
    public class BleDevice : BaseDevice
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger(typeof(BleDevice));

        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleAdapter;

        private readonly IBleHwInterface hwInterface;
        private readonly BlePeripheralInfo peripheral;
        /// <summary>
        /// Rebuilt on each successful discovery. ReleaseServices empties it and unhooks each
        /// service's sample event.
        /// </summary>
        private readonly List<BleService> services = new List<BleService>();
        /// <summary>
        /// Holds the latest sample per attribute from the preferred service. This class never
        /// clears it, so old values stay readable after a disconnect.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();

        public BleDevice(DeviceInfo info, IDeviceEnvironment settings, IBleHwInterface hwInterface, IEventAggregator messenger = null)
            : base(info, settings, messenger)
        {
            this.hwInterface = hwInterface ?? throw new ArgumentNullException(nameof(hwInterface));
            // If GetPeripheral gives null, Connect returns at once and no connection is attempted.
            peripheral = hwInterface.GetPeripheral(info.Address);
            hwInterface.PeripheralDisconnectedEvent += PeripheralDisconnected;
            hwInterface.BluetoothStateChangedEvent += BluetoothStateChanged;
            // The handlers are attached before Connect runs, so a disconnect or state change
            // during the first attempt still reaches them.
            Connect();
        }

        /// <summary>
        /// The platform interfaces report no connection slot limit, so a failed connection is
        /// never put down to running out of channels.
        /// </summary>
        public bool OutOfChannelConnectFail => false;

        /// <summary>
        /// ToArray returns a snapshot, so callers can enumerate while samples keep arriving.
        /// </summary>
        public override IEnumerable<TrainingSample> CurrentValues => values.Values.ToArray();

        public override TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            return values.TryGetValue(attribute, out var sample) ? sample : null;
        }

        /// <summary>
        /// This is the union of the command flags of ready services only. With none ready it is
        /// CommandType.None.
        /// </summary>
        public override CommandType SupportedCommands => ReadyServices.Aggregate(CommandType.None, (commands, service) => commands | service.SupportedCommands);

        /// <summary>
        /// True when the fitness machine service must be started before it takes resistance
        /// commands.
        /// </summary>
        public bool RequiresStartTrainingSession()
        {
            return services.OfType<FtmsService>().Any(service => service.RequiresStartTrainingSession);
        }

        public override bool SendCommand(Command command)
        {
            if (command == null)
            {
                return false;
            }

            // Only ready services that support this command type compete, ranked by the bike
            // controllable order. The result is false when none qualifies or the chosen service
            // rejects the command.
            var service = Preferred(ReadyServices.Where(s => s.SupportsCommands(command.Type)), BleApiPriorities.BikeControllablePriorities);
            return service != null && service.SendCommand(command);
        }

        protected internal override void Release()
        {
            hwInterface.PeripheralDisconnectedEvent -= PeripheralDisconnected;
            hwInterface.BluetoothStateChangedEvent -= BluetoothStateChanged;
            ReleaseServices();
            // When the adapter is already disposed, the peripheral calls are skipped, but the
            // services above are released either way.
            if (peripheral != null && !hwInterface.IsDisposed)
            {
                hwInterface.DisconnectPeripheral(peripheral, null);
                hwInterface.ReleasePeripheral(peripheral);
            }

            base.Release();
        }

        private IEnumerable<BleService> ReadyServices => services.Where(s => s.State == ServiceState.Ready);

        private void Connect()
        {
            // Connects only when a peripheral exists, Bluetooth is on and the status is
            // Disconnected. Calls made while Connecting, Connected, Failed or Released do nothing.
            if (peripheral == null || hwInterface.BleState != BleState.On || ConnectionStatus != DeviceConnectionStatus.Disconnected)
            {
                return;
            }

            // The status is set before ConnectPeripheral, so a second Connect, for example from a
            // Bluetooth state event, is ignored while this attempt runs.
            ConnectionStatus = DeviceConnectionStatus.Connecting;
            hwInterface.ConnectPeripheral(peripheral, PeripheralConnected);
        }

        private void PeripheralConnected(IBleHwInterface source, BlePeripheralInfo connected, BleResponse response)
        {
            // Callbacks can arrive after Release, so their results are dropped once the status is
            // Released.
            if (ConnectionStatus == DeviceConnectionStatus.Released)
            {
                return;
            }

            if (!response.IsSuccess)
            {
                Log.Warn($"Connecting {DeviceInfo.ToLogString()} failed: {response}");
                // Failure returns to Disconnected, not Failed, and nothing retries here. A later
                // disconnect or Bluetooth-on event calls Connect again.
                ConnectionStatus = DeviceConnectionStatus.Disconnected;
                return;
            }

            hwInterface.DiscoverServices(peripheral, ServicesDiscovered);
        }

        private void ServicesDiscovered(IBleHwInterface source, BlePeripheralInfo discovered, BleResponse<List<BleServiceInfo>> response)
        {
            if (ConnectionStatus == DeviceConnectionStatus.Released)
            {
                return;
            }

            if (!response.IsSuccess || response.Data == null)
            {
                Log.Warn($"Discovering services of {DeviceInfo.ToLogString()} failed: {response}");
                ConnectionStatus = DeviceConnectionStatus.Disconnected;
                return;
            }

            // Services from an earlier discovery are released first, so a repeated discovery does
            // not leave duplicate services hooked up.
            ReleaseServices();
            foreach (var serviceInfo in response.Data)
            {
                var service = CreateService(serviceInfo);
                if (service == null)
                {
                    continue;
                }

                services.Add(service);
                service.SampleChanged += ServiceSampleChanged;
            }

            if (Debug)
            {
                Log.Debug($"{DeviceInfo.ToLogString()} services: {string.Join(", ", services.Select(s => s.GetType().Name))}");
            }

            if (services.Count == 0)
            {
                Log.Warn($"{DeviceInfo.ToLogString()} offers no service the app knows");
                // A connected peripheral with no known service is marked Failed. The peripheral
                // link itself is left open.
                ConnectionStatus = DeviceConnectionStatus.Failed;
                return;
            }

            // Discovery may finish at once and report ready through the callbacks, so the
            // services are all registered first.
            foreach (var service in services.ToArray())
            {
                // The loop runs over a copy, so it stays valid if a callback during discovery,
                // such as a disconnect, clears services.
                service.DiscoverCharacteristics();
            }
        }

        private BleService CreateService(BleServiceInfo info)
        {
            // Matches are tried in the order FTMS, Tacx FE-C, RSC. Each service gets the same two
            // callbacks, and FTMS is built with FixType.None.
            if (info.MatchGuid(BleApi.Services.FitnessMachine))
            {
                return new FtmsService(info, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated, FixType.None);
            }

            if (info.MatchGuid(BleApi.Services.TacxFec))
            {
                return new TacxFecService(info, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
            }

            if (info.MatchGuid(BleApi.Services.Rsc))
            {
                return new RscService(info, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
            }

            // Any other service gives null, and the caller skips it.
            return null;
        }

        private void ServiceStateChanged(BleService service, ServiceState state)
        {
            if (ConnectionStatus == DeviceConnectionStatus.Released)
            {
                return;
            }

            // Any ready service makes the device Connected, while Failed needs every service to
            // have failed. Otherwise, for example with one service still discovering and one
            // failed, the status is left unchanged.
            if (ReadyServices.Any())
            {
                ConnectionStatus = DeviceConnectionStatus.Connected;
            }
            else if (services.All(s => s.State == ServiceState.Failed))
            {
                ConnectionStatus = DeviceConnectionStatus.Failed;
            }

            // The device info is refreshed on every state change, even when the status stayed the
            // same.
            UpdateDeviceInfo();
        }

        private void ServiceCapabilitiesUpdated(BleService service)
        {
            UpdateDeviceInfo();
        }

        /// <summary>
        /// Adds what the ready services support to the device info.
        /// </summary>
        private void UpdateDeviceInfo()
        {
            var ready = ReadyServices.ToList();
            // Source types only grow: they start from the current flags and OR in each ready
            // service's flags. Attributes likewise start from the current list, so a service that
            // stops later does not remove what it added.
            var sourceTypes = ready.Aggregate(DeviceInfo.SupportedSourceTypes, (types, s) => types | s.SupportedSourceTypes);
            var attributes = DeviceInfo.SupportedAttributes
                .Union(Enum.GetValues(typeof(SydenorAttribute)).Cast<SydenorAttribute>().Where(a => ready.Any(s => s.SupportsAttribute(a))))
                .ToList();

            // Because the union only adds, an equal count means nothing new was added. For
            // example, three current attributes plus a ready service offering one of them still
            // give three, and the method returns.
            if (sourceTypes == DeviceInfo.SupportedSourceTypes && attributes.Count == DeviceInfo.SupportedAttributes.Count())
            {
                return;
            }

            // A new DeviceInfo is built rather than edited. It keeps interface, address, name and
            // manufacturer and carries the merged attributes and source types.
            DeviceInfo = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, DeviceInfo.Address)
                .Name(DeviceInfo.Name)
                .Manufacturer(DeviceInfo.Manufacturer)
                .AddAttributes(attributes)
                .AddSourceTypes(sourceTypes)
                .Build();
        }

        private void ServiceSampleChanged(object sender, TrainingSample sample)
        {
            // The preferred service is chosen among all services that support the attribute, ready
            // or not, ranked by that attribute's priority list.
            var preferred = Preferred(services.Where(s => s.SupportsAttribute(sample.Type)), PrioritiesOf(sample.Type));
            // A sample from a lower-ranked service is dropped. For example, if FTMS and Tacx FE-C
            // both report power, only the one earlier in BikePowerPriorities reaches values. With
            // no candidate at all, the sample is kept.
            if (preferred != null && !ReferenceEquals(preferred, sender))
            {
                return;
            }

            // The sample is stored before subscribers are called, so a handler calling
            // CurrentValue sees it.
            values[sample.Type] = sample;
            sampleChanged?.Call(this, sample);
        }

        private static Guid[] PrioritiesOf(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Power:
                    return BleApiPriorities.BikePowerPriorities;
                case SydenorAttribute.Speed:
                    return BleApiPriorities.BikeSpeedPriorities;
                case SydenorAttribute.Cadence:
                    return BleApiPriorities.BikeCadencePriorities;
                case SydenorAttribute.HeartRate:
                    return BleApiPriorities.HeartRatePriorities;
                default:
                    // Other attributes have no priority list, so every candidate ranks last and
                    // the first discovered supporting service wins.
                    return new Guid[0];
            }
        }

        /// <summary>
        /// The candidate whose service comes first in the priority list; services missing from the
        /// list come after, in discovery order.
        /// </summary>
        private static BleService Preferred(IEnumerable<BleService> candidates, Guid[] priorities)
        {
            // Example: with priorities [A, B] and candidates in the order X, B, A, the ranks are
            // -1, 1 and 0. They sort to A, B, X, so A is returned. Empty candidates give null.
            return candidates
                .Select((service, index) => (service, rank: Array.FindIndex(priorities, id => service.ServiceInfo.MatchGuid(id)), index))
                .OrderBy(c => c.rank < 0 ? int.MaxValue : c.rank)
                .ThenBy(c => c.index)
                .Select(c => c.service)
                .FirstOrDefault();
        }

        private void PeripheralDisconnected(IBleHwInterface source, BlePeripheralInfo disconnected, BleResponse response)
        {
            // Events for other peripherals on the same adapter are ignored.
            if (!Equals(disconnected, peripheral) || ConnectionStatus == DeviceConnectionStatus.Released)
            {
                return;
            }

            ReleaseServices();
            ConnectionStatus = DeviceConnectionStatus.Disconnected;
            // Reconnects straight away. Connect's guard stops this if Bluetooth is off.
            Connect();
        }

        private void BluetoothStateChanged(IBleHwInterface source, BleState state)
        {
            if (ConnectionStatus == DeviceConnectionStatus.Released)
            {
                return;
            }

            if (state == BleState.On)
            {
                Connect();
            }
            else
            {
                // Any state other than On tears down the services and marks the device
                // Disconnected. Connecting resumes only when On is reported again.
                ReleaseServices();
                ConnectionStatus = DeviceConnectionStatus.Disconnected;
            }
        }

        private void ReleaseServices()
        {
            foreach (var service in services)
            {
                // The sample handler is unhooked before Release, so a released service can no
                // longer write to values.
                service.SampleChanged -= ServiceSampleChanged;
                service.Release();
            }

            // The list is cleared after the loop, so it is not changed while being enumerated.
            services.Clear();
        }
    }
}
