/*
 * Drives the detail view for the device assigned to one source type. Each frame it picks up the
 * current device and pushes name, status, signal, device info and visibility flags to the view. It
 * refreshes up to four live sample values at most every half second. The source type must be set
 * before Start, which fetches the view and passes it the type, and a pending connection device
 * overrides the device from DeviceSetManager. Connection-status messages for any of the device's
 * source addresses re-request crank length and log the device, and navigation requests go to
 * actions the owner assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Device.TireSize;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using PeldaRia.Logging;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;
using Sydenor.Backend;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Extensions;

namespace Sydenor.UI.Device
{
    public class SelectedDeviceViewController : ViewController, IHandle<DeviceConnectionStatusChangedMessage>
    {
        /// <summary>
        /// Starts true; in the Lorvavo build it stays true only while the user has no trainings, and
        /// when false the debug button is never shown.
        /// </summary>
        private bool allowDebugButton = true;
        
        /// <summary>
        /// Debug logging here needs both the logger's debug level and the any-adapter debug
        /// setting.
        /// </summary>
        private bool Debug => log.IsDebugEnabled && AppConfig.DebugAnyDeviceAdapter;
        
        /// <summary>
        /// These actions have private getters: the owning screen assigns them, and this controller
        /// reads them only to invoke them.
        /// </summary>
        public Action<BaseDevice> ShowCalibrationScreenAction { private get; set; }
        public Action<Action> ShowTrainerSelectionScreenAction { private get; set; }
        public Action<BaseDevice> ShowDebugScreenAction { private get; set; }
        
        public Action DeviceChangedAction { private get; set; }
        public event Action OnDisplayAllSensorsClick;
        
        private DeviceSetManager deviceSetManager;
        private SelectedDeviceViewBase view;
        private DeviceSourceType type;
        private UnitSystem userUnitSystem;
        private DeviceInfoFormatter infoFormatter;

        private AbstractDevice device;
        private AbstractDevice pendingConnectionDevice;
        /// <summary>
        /// Time of the last value refresh, which Update compares against to limit UpdateValues to
        /// about twice a second.
        /// </summary>
        private TimeSpan updateValuesTimestamp;
        /// <summary>
        /// These hold the trainer and tire size last sent to the view, and UpdateTrainer compares
        /// against them so the view is not updated every frame.
        /// </summary>
        private TrainerData classicTrainer;
        private TireSize.TireSize tireSize;

        protected override void Awake()
        {
            base.Awake();
            
            deviceSetManager = IoC.Get<DeviceSetManager>();
            userUnitSystem = IoC.Get<IUserManager>().GetUser().UnitSystem;
            // The trainings check runs once, in Awake, so trainings added later do not change this
            // controller's flag.
            if (BuildConfig.IsLorvavoApp)
            {
                allowDebugButton = IoC.Get<TrainingManager>().Trainings.IsNullOrEmpty();
            }
        }

        protected override void Start()
        {
            base.Start();
            
            view = GetComponent<SelectedDeviceViewBase>();
            // Start assigns view, and after that SetSourceType throws, so the type has to be set
            // between creation and Start.
            view.SetSourceType(type);
            
            InitDeviceIfChanged();
        }

        protected void Update()
        {
            // This runs every frame so that a device swapped in DeviceSetManager, or a newly set
            // pending device, is picked up without a message.
            InitDeviceIfChanged();
            
            if (device == null)
            {
                view.ShowEmpty(true);
            }
            else
            {
                UpdateBaseDeviceCommonInfo(device);

                if (device is SpeedToPowerDevice speedToPowerDevice)
                {
                    UpdateTrainer(speedToPowerDevice);
                }

                // Calibration is offered for both power meters and controllable trainers, but only
                // while the device is connected.
                view.ShowCalibration = (type is DeviceSourceType.CyclingPower or DeviceSourceType.CyclingControllable) && device.IsConnected;
                // Crank support is available only for power meters, not trainers.
                view.ShowCrank = type == DeviceSourceType.CyclingPower && device.IsConnected && device.SupportsCommands(CommandType.SetCrankLength);
                view.ShowDebugSupportsGearing = false;
                view.ShowDebugButton(ShowDebugButton(device));
                view.ShowEmpty(false);

                UpdateInfo();

                // With a strict 0.5 s threshold at 60 frames per second, values refresh about
                // every 30 frames.
                if (Clock.SecondsSince(updateValuesTimestamp) > 0.5)
                {
                    if (BuildConfig.IsLorvavoApp)
                    {
                        // On TG we need to update the values even from second device if such exist 
                        var deviceSampleSource = device as ISampleSource ?? 
                                                 device.SourceDevices.FirstOrDefault(baseDevice => baseDevice != null);
                        UpdateValues(deviceSampleSource);
                    }
                    else
                    {
                        UpdateValues(device as ISampleSource);
                    }
                    updateValuesTimestamp = Clock.Now;
                }
            }
        }

        public void SetPendingConnectionDevice(BaseDevice pendingDevice)
        {
            pendingConnectionDevice = pendingDevice;
        }

        public void Handle(DeviceConnectionStatusChangedMessage message)
        {
            // A match needs any source device of the current device to share the message device's
            // address; with a null message device the address compared is null.
            var isDeviceMatch = device != null && device.SourceDevices.Any(baseDevice => baseDevice.Address == message.Device?.Address);
            if (isDeviceMatch)
            {
                // Request crank length setting when a device has been connected.
                GetCrankLength();
                LogDevice();
            }
        }

        public void SetSourceType(DeviceSourceType value)
        {
            if (view != null)
            {
                throw new InvalidOperationException("DeviceSourceType must be set before view is initialized");
            }
            type = value;
        }

        public void DisplayAllSensors()
        {
            OnDisplayAllSensorsClick?.Invoke();
        }

        public void RemoveDevice()
        {
            // After the source is cleared, the next Update sees a null device, unless a pending
            // device is set, and shows the empty state.
            deviceSetManager.SetSource(type, null);
            deviceSetManager.ReleaseRemovedDevices();
        }

        /// <summary>
        /// Expects a device to be set; the text is parsed with the current culture, so a decimal
        /// separator mismatch lands in the catch, which clears the running flag and logs it.
        /// </summary>
        public void SetCrankLength(string text)
        {
            if (!device.IsConnected || !device.SupportsCommands(CommandType.SetCrankLength))
            {
                return;
            }

            try
            {
                // The running flag is raised before parsing, and each exit below resets it: in the
                // response callback, on a failed send, or in the catch. For example, "172.5"
                // parses under a dot-decimal culture, while "abc" throws FormatException and is
                // only reset and logged.
                view.SetSetCrankRunning(true);
                var crankLength = double.Parse(text);
                var commandResult = device.SendCommand(
                    CommandFactory.SetCrankLength(crankLength, response =>
                    {
                        view.SetSetCrankRunning(false);
                        if (!response.IsSuccess)
                        {
                            log.Warn("Set crank length failed");
                        }
                    })
                );
                // When SendCommand returns false, the flag is reset here instead of waiting for
                // the response callback.
                if (!commandResult)
                {
                    view.SetSetCrankRunning(false);
                    log.Warn("Sending crank length failed");
                }
            }
            catch (Exception e)
            {
                view.SetSetCrankRunning(false);
                log.Warn(e, $"Unable to parse {text} to crank length");
            }
        }

        public void GetCrankLength()
        {
            // This only marks the request as running in the view. It dereferences device, so it
            // needs one: Handle checks for that, and the try block in InitDeviceIfChanged absorbs
            // the null case.
            if (device.IsConnected && device.SupportsCommands(CommandType.RequestCrankLength))
            {
                view.SetRequestCrankRunning(true);
            }
        }

        public void NavigateToCalibrationScreen()
        {
            log.Warn($"Trying to navigate to calibration screen with {device} that does not support calibration");
        }

        public void NavigateToTrainerSelectionScreen()
        {
            // The callback runs after a trainer is chosen and loads the bike set's classic
            // trainer, which may be null, into a SpeedToPowerDevice.
            ShowTrainerSelectionScreenAction?.Invoke(() =>
            {
                if (Debug)
                {
                    log.Debug("Trainer changed");
                }

                // Update trainer on SpeedToPowerDevice
                if (device is SpeedToPowerDevice speedToPowerDevice)
                {
                    speedToPowerDevice.InitTrainer(deviceSetManager.BikeDeviceSet?.ClassicTrainer);
                }
                else
                {
                    log.Warn("Trying to update trainer to no SpeedToPowerDevice");
                }
            });
        }

        public void NavigateToDebugScreen()
        {
            // A ResistanceController is unwrapped to its inner device, and any other device is
            // used only if it is itself a BaseDevice. The screen opens only when that device's
            // info lists CyclingControllable.
            var baseDevice = (device as ResistanceController)?.Device ?? device as BaseDevice;
            if (baseDevice != null && baseDevice.DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable))
            {
                ShowDebugScreenAction?.Invoke(baseDevice);
            }
            else
            {
                log.Warn($"Trying to navigate to debug screen with {device} that does not support resistance control");
            }
        }

        public bool DeviceConnected()
        {
            // This is false when there is no device, because the null-conditional yields null,
            // which does not equal Connected.
            return device?.ConnectionStatus == DeviceConnectionStatus.Connected;
        }

        private void InitDeviceIfChanged()
        {
            // A pending device takes priority: while one is set, changes in DeviceSetManager are
            // ignored, and without one the device follows GetDevice(type). Both checks use ==, so
            // the rest runs only on an actual change.
            if (pendingConnectionDevice != null)
            {
                if (pendingConnectionDevice == device)
                {
                    return;
                }
            }
            else if (device == deviceSetManager.GetDevice(type))
            {
                return;
            }

            device = pendingConnectionDevice ?? deviceSetManager.GetDevice(type);

            try
            {
                // When the new device is null, this line throws before assigning, the catch
                // swallows it, and infoFormatter keeps the previous formatter; Update shows the
                // empty state in that case. The same catch also absorbs failures from
                // GetCrankLength and LogDevice.
                infoFormatter = new DeviceInfoFormatter(device.SourceDevices.FirstOrDefault());

                GetCrankLength();
                LogDevice();
            }
            catch
            {
            }

            if (device is ISampleSource sampleSource)
            {
                SydenorAttribute[] attributes = sampleSource.SupportedAttributes.ToArray();
                // UpdateValues has only four slots, so extra attributes never show. The warning
                // goes through log.Once, keyed by the joined source addresses, and ?. skips Warn
                // when Once returns null.
                if (attributes.Length > 4)
                {
                    log.Once("More then 4 attributes for device", string.Join(", ", device.SourceDevices.Select(baseDevice => baseDevice.Address)))
                       ?.Warn($"More then 4 attributes for device {device} {type}: {string.Join(", ", attributes)}");
                }
            }

            // This fires on every change, including a change to no device.
            DeviceChangedAction?.Invoke();
        }

        private void UpdateTrainer(SpeedToPowerDevice speedToPowerDevice)
        {
            // Refresh when the trainer or the tire size has changed
            if (classicTrainer?.TrainerId != speedToPowerDevice.ClassicTrainer.TrainerId || 
                string.Equals(tireSize?.Name, deviceSetManager.BikeDeviceSet?.TireSize?.Name, StringComparison.InvariantCultureIgnoreCase)
                == false)
            {
                classicTrainer = speedToPowerDevice.ClassicTrainer;
                tireSize = deviceSetManager.BikeDeviceSet?.TireSize;
                view.SetTrainerData(classicTrainer, tireSize);
            }
        }

        private void UpdateBaseDeviceCommonInfo(AbstractDevice baseDevice)
        {
            view.SetName(baseDevice.Name);
            view.SetConnectionStatus(baseDevice.ConnectionStatus);
            view.SetSignalStrength(baseDevice.SignalStrength);
        }

        private void UpdateInfo()
        {
            if (infoFormatter != null)
            {
                view.SetBattery(infoFormatter.GetBatteryStatus());
                view.SetManufacturer(infoFormatter.GetManufacturer());
                view.SetFwRevision(infoFormatter.GetFwRevision());
                view.SetSwRevision(infoFormatter.GetSwRevision());
                view.SetHwRevision(infoFormatter.GetHwRevision());
                view.SetSerial(infoFormatter.GetSerial());
                view.SetModel(infoFormatter.GetModel());
                view.SetLocation(infoFormatter.GetLocation());
            }
        }

        private void UpdateValues(ISampleSource sampleSource)
        {
            if (sampleSource == null)
            {
                return;
            }

            // Attributes with no UI counterpart are dropped, so only heart rate, cadence, speed
            // and power can fill slots, in the order FilterAndSortAttributes gives.
            var attributes = FilterAndSortAttributes(sampleSource)
                .Where(attribute => attribute.ToUiAttribute() != UiSydenorAttribute.None)
                .ToArray();

            const int valueViewCount = 4;

            for (var i = 0; i < valueViewCount; i++)
            {
                // With fewer than four attributes, ElementAtOrDefault gives the enum's default
                // value for the spare slots, and a slot is cleared when CurrentValue returns null
                // for it. A valid sample shows its formatted value and unit, and an invalid one
                // shows N/A with the unit.
                var attribute = attributes.ElementAtOrDefault(i);
                var sample = sampleSource.CurrentValue(attribute);
                
                if (sample == null)
                {
                    view.SetValueUnits(i, null, null);
                }
                else if (TrainingSampleValidator.IsValid(sample))
                {
                    view.SetValueUnits(i, attribute.ToUiAttribute().FormatAttributeParts(sample.Value, userUnitSystem));
                }
                else
                {
                    view.SetValueUnits(i, "N/A", attribute.ToUiAttribute().FormatAttributeUnit(userUnitSystem));
                }
            }
        }

        private void LogDevice()
        {
            if (Debug)
            {
                // When the device is not a sample source, the log lists an empty attribute set.
                var sampleSource = device as ISampleSource;
                log.Debug($"Device source type: {type} (supports show calibration: " +
                          $"{type is DeviceSourceType.CyclingPower or DeviceSourceType.CyclingControllable}, " +
                          $"connection status: {device?.ConnectionStatus}, " +
                          $"supported attributes: [" +
                          $"{string.Join(", ", sampleSource?.SupportedAttributes ?? new List<SydenorAttribute>())}" +
                          $"])");
            }
        }

        private IEnumerable<SydenorAttribute> FilterAndSortAttributes(ISampleSource sampleSource)
        {
            // Attributes with no current value are skipped. The source type's required attribute
            // gets sort key 1 and the others take DeviceExtensions.Order; OrderBy is stable, so
            // ties keep the device's order.
            return sampleSource.SupportedAttributes.Where(attribute => sampleSource.CurrentValue(attribute) != null)
                .OrderBy(attribute => type.RequiredAttribute() == attribute ? 1 : DeviceExtensions.Order(attribute));
        }
        
        private bool ShowDebugButton(AbstractDevice absDevice)
        {
            // The button needs the build-level permission, then a connected device that supports
            // CyclingControllable, and then a transport whose debug switch is on.
            if (!allowDebugButton)
            {
                return false;
            }
            
            if (absDevice == null || !absDevice.IsConnected || !absDevice.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable))
            {
                return false;
            }

            if (absDevice is ResistanceController controller)
            {
                // A ResistanceController is judged by the transport type of the device it wraps.
                absDevice = controller.Device;
            }

            // Each transport type has its own AppConfig switch, and the device must match one type
            // whose switch is on.
            var allowAntDebugButton = absDevice is Backend.Device.Ant.AntDevice && AppConfig.DebugAntAdapter;
            var allowBleDebugButton = absDevice is Backend.Device.Ble.BleDevice && AppConfig.DebugBleAdapter;
            var allowTgBleDebugButton = absDevice is Backend.Device.LorvaVo.LorvaVoDevice && AppConfig.DebugTgAdapter;
            var allowSimDebugButton = absDevice is Backend.Device.Simulator.SimulatorDevice && AppConfig.DebugDeviceAdapter;
            
            return allowAntDebugButton || allowBleDebugButton || allowTgBleDebugButton || allowSimDebugButton;
        }
    }
}
