/*
 * Exposes a Lorvavo trainer, reached through an ITgHwInterface, as a device adapter that creates
 * and releases one LorvaVoDevice per device address. The adapter state follows the hardware's
 * ready signal and a local on/off switch. The constructor, OnReadyCallback, TurnOn and TurnOff all
 * write State, and the turnedOff flag keeps a late ready signal from marking a switched-off
 * adapter Ready. The static bike and run DeviceInfo entries feed DefaultDeviceSetData. Disposal
 * unhooks the ready event, stops training and disposes the interface when it is disposable.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.LorvaVo.HwInterface;
using Sydenor.Backend.Device.LorvaVo.HwInterface.Simulator;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Settings;
using Sydenor.UI.Device;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using Sydenor.Utils;

namespace Sydenor.Backend.Device.LorvaVo {
	public abstract class BaseLorvaVoDeviceAdapter : DeviceAdapter {
		/// <summary>
		/// Set by TurnOff and cleared by TurnOn. OnReadyCallback and CreateDevice read it, so it
		/// outlasts ready events that arrive while the adapter is switched off.
		/// </summary>
		private bool turnedOff;
		private readonly ITgHwInterface hwInterface;

		private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugTgAdapter;
		private static readonly ILogger Log = SydenorLogger.GetLogger();

		private static DeviceInfo BikeDeviceInfo { get; } = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.LorvaVo, "LorvavoBike")
			.Name("Lorvavo").AddAttributes(new[] { SydenorAttribute.Power, SydenorAttribute.Cadence, SydenorAttribute.Speed, SydenorAttribute.HeartRate }).AddSourceTypes(
				DeviceSourceType.CyclingPower | DeviceSourceType.HeartRate | DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingControllable).Build();

		[ObsoleteRunningMode]
		private static DeviceInfo RunDeviceInfo { get; } = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.LorvaVo, "LorvavoRun")
			.Name("Lorvavo").AddAttributes(new[] { SydenorAttribute.Power, SydenorAttribute.Cadence, SydenorAttribute.Speed, SydenorAttribute.HeartRate }).AddSourceTypes(
				DeviceSourceType.HeartRate | DeviceSourceType.RunningPower | DeviceSourceType.RunningSpeed | DeviceSourceType.RunningCadence | DeviceSourceType.RunningControllable).Build();

		/// <summary>
		/// The bike device set, its sources and the resistance controller entry all reference this
		/// one list instance.
		/// </summary>
		private static readonly List<DeviceInfoData> BikeDeviceInfoData = new List<DeviceInfoData>() { BikeDeviceInfo.ToData() };
		private static readonly SourceDeviceData BikeSourceDeviceData = new SourceDeviceData {
			Devices = BikeDeviceInfoData,
			Type = SourceDeviceType.SimpleDevice
		};

		[ObsoleteRunningMode]
		private static readonly List<DeviceInfoData> RunDeviceInfoData = new List<DeviceInfoData>() { RunDeviceInfo.ToData() };
		[ObsoleteRunningMode]
		private static readonly SourceDeviceData RunSourceDeviceData = new SourceDeviceData {
			Devices = RunDeviceInfoData,
			Type = SourceDeviceType.SimpleDevice
		};

		/// <summary>
		/// Every power, cadence, heart-rate and resistance source in the default bike set points at
		/// the single Lorvavo bike entry.
		/// </summary>
		public static readonly DeviceSetData DefaultDeviceSetData = new DeviceSetData {
			BikeDeviceSet = new BikeDeviceSetData {
				Devices = BikeDeviceInfoData,
				Type = SourceDeviceType.BikeDeviceSet,
				PowerSource = BikeSourceDeviceData,
				HeartRateSource = BikeSourceDeviceData,
				CadenceSource = BikeSourceDeviceData,
				ResistanceControllerSource = new SourceDeviceData {
					Devices = BikeDeviceInfoData,
					Type = SourceDeviceType.ResistanceController
				},
				ClassicTrainer = null,
				TireSize = null
			},
			RunDeviceSet = new RunDeviceSetData {
				Devices = RunDeviceInfoData,
				Type = SourceDeviceType.RunDeviceSet,
				SpeedSource = RunSourceDeviceData,
				HeartRateSource = RunSourceDeviceData,
				CadenceSource = RunSourceDeviceData
			}
		};

		/// <summary>
		/// The handler is subscribed before IsReady is asked, so a ready signal raised after
		/// subscribing is not missed. If the interface is already ready, the callback runs
		/// directly, and because turnedOff starts false the adapter becomes Ready. A null interface
		/// leaves the adapter Unavailable, and no method in this class moves it out of that state.
		/// </summary>
		protected BaseLorvaVoDeviceAdapter([NotNull] ITgHwInterface hwInterface, [NotNull] IDeviceEnvironment settings) : base(settings) {
			if (hwInterface == null) {
				State = DeviceAdapterState.Unavailable;
			} else {
				this.hwInterface = hwInterface;
				hwInterface.OnReadyEvent += OnReadyCallback;

				if (!hwInterface.IsReady()) {
					State = DeviceAdapterState.NotReady;
				} else {
					OnReadyCallback(hwInterface);
				}
			}
		}

		/// <summary>
		/// The flag is set before the Unavailable check, so it is recorded in every case. Only the
		/// simulator interface is actually powered down; for any other interface only the adapter's
		/// State drops to NotReady.
		/// </summary>
		public void TurnOff() {
			CheckDisposed();

			turnedOff = true;

			if (State == DeviceAdapterState.Unavailable) {
				return;
			}

			if (hwInterface is TgSimulatorHwInterface simulatorHwInterface) {
				simulatorHwInterface.TurnOff();
			}

			State = DeviceAdapterState.NotReady;
		}

		public void TurnOn() {
			CheckDisposed();

			turnedOff = false;

			if (State == DeviceAdapterState.Unavailable) {
				return;
			}

			if (hwInterface is TgSimulatorHwInterface simulatorHwInterface) {
				simulatorHwInterface.TurnOn();
			}

			// Unlike OnReadyCallback, this asks the interface directly. A simulator that was just
			// turned on reports On at once, so the adapter returns to Ready without waiting for an
			// event.
			State = hwInterface.IsReady() ? DeviceAdapterState.Ready : DeviceAdapterState.NotReady;
		}

		private void OnReadyCallback(ITgHwInterface source) {
			// A ready signal that arrives while switched off leaves the adapter NotReady; TurnOn
			// works out the state again later.
			State = turnedOff ? DeviceAdapterState.NotReady : DeviceAdapterState.Ready;
		}

		protected override ConnectionInterface Interface => ConnectionInterface.LorvaVo;
		/// <summary>
		/// Scanning is not supported: callers get NotSupportedException, and StopScanInternal does
		/// nothing.
		/// </summary>
		protected override bool StartScanInternal() {
			throw new NotSupportedException("BaseLorvaVoDeviceAdapter is not supposed to perform scan!");
		}

		protected override void StopScanInternal() {
		}

		/// <summary>
		/// Returns null when there is no interface, when the info belongs to another connection
		/// interface, or when the adapter is switched off outside the editor build; in the editor
		/// the switch is ignored. A device already created for the address is returned as is.
		/// Otherwise the dictionary is replaced by an extended copy, so code holding the previous
		/// dictionary keeps an unchanged snapshot.
		/// </summary>
		public override BaseDevice CreateDevice([NotNull] DeviceInfo deviceInfo) {
			// ReSharper disable once ParameterOnlyUsedForPreconditionCheck.Global
			
			CheckDisposed();

			if (deviceInfo == null) {
				throw new ArgumentNullException(nameof(deviceInfo));
			}

			if (hwInterface == null) {
				return null;
			}

			if (deviceInfo.Interface != Interface) {
				return null;
			}

			if (!BuildConfig.GetInstance().IsEditor && turnedOff) {
				return null;
			}

			if (IsDeviceCreated(deviceInfo)) {
				if (Debug) {
					Log.Debug("Device " + deviceInfo.DebugString() + " already exists!");
				}

				return DevicesInternal[deviceInfo.Address];
			}

			var device = new LorvaVoDevice(deviceInfo, EnvironmentSettings, hwInterface, messenger);

			DevicesInternal = new Dictionary<string, BaseDevice>(DevicesInternal) { { device.Address, device } };

			if (Debug) {
				Log.Debug("Device " + deviceInfo.DebugString() + " created!");
			}

			return device;
		}

		/// <summary>
		/// Only LorvaVoDevice instances reach the base release; any other device, or a missing
		/// interface, returns false.
		/// </summary>
		public override bool ReleaseDevice(BaseDevice device) {
			CheckDisposed();

			if (hwInterface == null) {
				return false;
			}

			if (!(device is LorvaVoDevice tgDevice)) {
				return false;
			}

			if (Debug) {
				Log.Debug("Disposing device " + tgDevice.DeviceInfo.DebugString() + "!");
			}
			return base.ReleaseDevice(tgDevice);
		}

		/// <summary>
		/// Unsubscribing stops a disposed adapter from taking ready events that would write State.
		/// </summary>
		protected override void DoDisposeManaged() {
			Reset();
			base.DoDisposeManaged();

			if (hwInterface != null) {
				hwInterface.OnReadyEvent -= OnReadyCallback;
				hwInterface.StopTraining();
			}
		}

		protected override void DoDisposeUnmanaged() {
			base.DoDisposeUnmanaged();
			(hwInterface as IDisposable)?.Dispose();
		}

		public override SignalStrength SignalStrength(string deviceAddress) {
			return null;
		}
	}
}
