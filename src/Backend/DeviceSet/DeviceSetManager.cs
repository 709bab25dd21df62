/*
 * Owns the active bike device set. It loads the stored DeviceSetData and builds the set from it
 * through SampleSourceFactory and the main adapter. It writes the set back to storage whenever the
 * set reports a change or one of its devices publishes new info. The simulator switch and power
 * values live in the stored data, and every save re-applies the tire size and simulator settings,
 * turning the matching adapters on or off. User weight from user messages is copied into the
 * shared DeviceEnvironment. After disposal, the handlers log and return, and the public setters
 * throw.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using fastJSON;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.Device.LorvaVo;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Sydenor.UI.Device;
using Sydenor.UI.Device.TireSize;
using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.DeviceSet
{
	public class DeviceSetManager : EventAggregatorSubscriber, IHandle<UserRefreshedMessage>, IHandle<UserDataChangedMessage>, IHandle<DeviceInfoChangedMessage>
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();

		internal readonly ILoggingManager LoggingManager;

		private IDeviceSetsDao deviceSetsDao;
		private bool useSimulator;
		private bool setMultipleSources;
		private int simulatorPower;
		private bool simulatorConstantPower;
		private readonly DeviceEnvironment settings;
		private readonly DeviceSetData defaultDeviceSetData;

		/// <summary>
		/// Debug logging needs both the NLog debug level and the adapter debug switch in AppConfig.
		/// </summary>
		private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugAnyDeviceAdapter;

		public bool SetMultipleSources
		{
			get => setMultipleSources;
			internal set
			{
				// The value is also pushed into the current set, and ResetDeviceSet applies it
				// again to each new set.
				setMultipleSources = value;
				if (DeviceSet != null)
					DeviceSet.SetMultipleSources = setMultipleSources;
			}
		}

		public DeviceSetManager(IDeviceSetsDao storage,
			DeviceEnvironment env = null,
			MainDeviceAdapter deviceAdapter = null,
			IUserManager userManager = null,
			bool setMultipleSource = true,
			DeviceSetData defaultDeviceSetData = null)
		{
			// Collaborators that are not passed in are resolved from the Caliburn IoC container.
			if (userManager == null)
				userManager = IoC.Get<IUserManager>();
			settings = env ?? DeviceEnvironment.GetInstance();
			// The weight is set before any set is built; later changes arrive through the user
			// messages.
			settings.UserWeight = userManager.GetUser().Weight;

			DeviceAdapter = deviceAdapter ?? IoC.Get<MainDeviceAdapter>();
			this.defaultDeviceSetData = defaultDeviceSetData ?? DeviceSetData.DefaultDeviceSetsData;

			// SetStorage builds the first device set, so DeviceAdapter and defaultDeviceSetData
			// must already be assigned at this point.
			SetStorage(storage);
			SetMultipleSources = setMultipleSource;
			
			LoggingManager = IoC.Get<ILoggingManager>();
			// This rebuilds the device set a second time, but only for the Lorvavo build. In other
			// builds the set from SetStorage is kept.
			UpdateLorvavoHwInterface();
		}

		public void SetStorage(IDeviceSetsDao storage)
		{
			if (storage == null)
				throw new ArgumentNullException(nameof(storage), "IDeviceSetsDao storage instance can not be null!");
			// The same storage means no rebuild; any other storage resets the adapter and rebuilds
			// the set from the new data.
			if (storage.Equals(deviceSetsDao))
				return;
			deviceSetsDao = storage;
			ResetDeviceSet();
		}

		#region Training

		public bool StartTraining()
		{
			// Each training call returns false when there is no bike set or no resistance
			// controller.
			return BikeDeviceSet?.ResistanceController?.StartTraining() == true;
		}

		public bool PauseTraining()
		{
			return BikeDeviceSet?.ResistanceController?.PauseTraining() == true;
		}

		public bool ResumeTraining()
		{
			return BikeDeviceSet?.ResistanceController?.ResumeTraining() == true;
		}

		public bool StopTraining()
		{
			return BikeDeviceSet?.ResistanceController?.StopTraining() == true;
		}

		#endregion

		/// <summary>
		/// Rebuilds in this order: reset the adapter, unhook the old set and release its wrappers,
		/// create the new set, release adapter devices the new set does not use, apply the
		/// settings, then subscribe to the new set.
		/// </summary>
		private void ResetDeviceSet()
		{
			DeviceAdapter.Reset();
			var data = DeviceSetsData;

			if (DeviceSet != null)
			{
				DeviceSet.DeviceSetChanged -= OnDeviceSetChanged;
				// Only wrapper devices are released here; plain devices are handled by
				// ReleaseRemovedDevices.
				DeviceSet.GetSources()
					.Apply(device => (device as WrapperDevice)?.Release());
			}

			try
			{
				// A null result from the factory also falls back to an empty BikeDeviceSet. A
				// non-null result of another type throws InvalidCastException in the cast, which
				// the general catch handles.
				DeviceSet = (BikeDeviceSet)SampleSourceFactory.CreateSource(data.BikeDeviceSet, DeviceAdapter) ?? new BikeDeviceSet();
			}
			catch (CreateSourceException ex)
			{
				Log.Warn(ex, $"Unable to create BikeDeviceSet due to CreateSourceException: {ex.Message}\n{JSON.ToJSON(data.BikeDeviceSet)}");
				DeviceSet = new BikeDeviceSet();
				// On failure the empty set is saved at once, replacing the stored data that could
				// not be built.
				UpdateDeviceSet();
			}
			catch (Exception ex)
			{
				Log.Warn(ex, $"Unable to create BikeDeviceSet due to Exception: {ex.Message}\n{JSON.ToJSON(data.BikeDeviceSet)}");
				DeviceSet = new BikeDeviceSet();
				UpdateDeviceSet();
			}

			ReleaseRemovedDevices();
			
			UpdateSetting(data);

			if (DeviceSet != null)
			{
				DeviceSet.DeviceSetChanged += OnDeviceSetChanged;
				DeviceSet.SetMultipleSources = SetMultipleSources;
			}
		}

		private void OnDeviceSetChanged(object sender, BaseDeviceSet e)
		{
			// Every change to the set is persisted unless the manager is disposed.
			if (!IsDisposed)
				UpdateDeviceSet();
		}

		public void Handle(UserRefreshedMessage message)
		{
			if (IsDisposed) {
				Log.Warn($"{GetType().Name} disposed, but {nameof(IHandle)} got called");
				return;
			}
			HandleUserDataChange(message.User);
		}

		public void Handle(UserDataChangedMessage message)
		{
			if (IsDisposed) {
				Log.Warn($"{GetType().Name} disposed, but {nameof(IHandle)} got called");
				return;
			}
			HandleUserDataChange(message.Data);
		}

		public void Handle(DeviceInfoChangedMessage message)
		{
			if (IsDisposed) {
				Log.Warn($"{GetType().Name} disposed, but {nameof(IHandle)} got called");
				return;
			}
			try {
				// Saves only when the changed device belongs to the current set, matched by
				// address; the catch also covers errors raised while saving.
				if (DeviceSet.SourceDevices.Any(d => d.Address.Equals(message.DeviceInfo.Address)))
					UpdateDeviceSet();
			} catch (Exception e) {
				Log.Error(e, $"Error during {nameof(UpdateDeviceSet)}: {e.Message}");
			}
		}

		protected override void DoDisposeManaged()
		{
			if (IsDisposed)
				return;
			
			// Releases wrapper devices only; the adapter and the storage are left as they are.
			DeviceSet?.GetSources()
				.Apply(device => (device as WrapperDevice)?.Release());

			IsDisposed = true;
		}

		#region Simulator

		public bool UseSimulators
		{
			get => useSimulator;
			set
			{
				CheckDisposed();
				if (useSimulator == value)
					return;
				// Stores the new flag; saving re-runs UpdateSimulatorSettings, which sets
				// useSimulator and switches the adapters.
				ChangeDeviceSetsDataIf(
					data =>
					{
						data.SimulatorAdapterOn = value;
						return true;
					});
				// On the Lorvavo build, this rebuilds the device set after the hardware adapter has
				// been switched.
				UpdateLorvavoHwInterface();
			}
		}

		public int SimulatorPower
		{
			get => simulatorPower;
			set
			{
				CheckDisposed();
				// The early return compares against the cached value, which
				// UpdateSimulatorSettings refreshes from storage.
				if (simulatorPower == value)
					return;
				ChangeDeviceSetsDataIf(
					data =>
					{
						data.SimulatorPower = value;
						return true;
					});
				UpdateSimulatorSettings(DeviceSetsData);
			}
		}

		public bool SimulatorConstantPower
		{
			get => simulatorConstantPower;
			set
			{
				CheckDisposed();
				if (simulatorConstantPower == value)
					return;
				ChangeDeviceSetsDataIf(
					data =>
					{
						data.SimulatorConstantPower = value;
						return true;
					});
				UpdateSimulatorSettings(DeviceSetsData);
			}
		}

		/// <summary>
		/// Each of these looks the adapter up in the main adapter on every read, and is null when
		/// no adapter of that type is registered.
		/// </summary>
		public SimulatorDeviceAdapter SimulatorDeviceAdapter => DeviceAdapter.GetAdapters(adapter => adapter is SimulatorDeviceAdapter).FirstOrDefault() as SimulatorDeviceAdapter;
		public BaseLorvaVoDeviceAdapter LorvaVoDeviceAdapter => DeviceAdapter.GetAdapters(adapter => adapter is LorvaVoDeviceAdapter).FirstOrDefault() as LorvaVoDeviceAdapter;
		public BaseLorvaVoDeviceAdapter LorvaVoSimulatorDeviceAdapter => DeviceAdapter.GetAdapters(adapter => adapter is LorvaVoSimulatorDeviceAdapter).FirstOrDefault() as LorvaVoSimulatorDeviceAdapter;

		#endregion

		/// <summary>
		/// Each read loads fresh data from storage. When nothing is stored, a copy of the default
		/// instance is returned, so changes to it are saved as the new data.
		/// </summary>
		public DeviceSetData DeviceSetsData
		{
			get
			{
				var data = deviceSetsDao.Load();
				if (data == null)
				{
					if (Debug)
						Log.Debug("Using default bike");
					data = JSON.DeepCopy(defaultDeviceSetData);
				}

				return data;
			}
		}

		public BaseDeviceSet DeviceSet { get; private set; }

		public BikeDeviceSet BikeDeviceSet => DeviceSet as BikeDeviceSet;

		public MainDeviceAdapter DeviceAdapter { get; }

		public void SetSource(DeviceSourceType type, AbstractDevice device)
		{
			CheckDisposed();
			DeviceSet.SetSource(type, device);
		}

		public bool IsDisposed { get; private set; }

		public void ReleaseRemovedDevices()
		{
			if (IsDisposed)
				return;
			// ExceptBy keeps only the adapter devices whose address matches none in the set, so a
			// device is kept whenever any set member shares its address.
			var adapterDevices = DeviceAdapter.GetDevices();
			var setDevices = DeviceSet.SourceDevices;

			// GetDevices also might contain a fake device given by the HeartRateSensorBluetoothSimulator, so select the deviceSetDevices and release the others
			foreach (var device in adapterDevices.ExceptBy(setDevices, device => device.Address))
				DeviceAdapter.ReleaseDevice(device);

			if (Debug)
				Log.Debug($"Devices connected: {DeviceAdapter.GetDevices().Count()}");
		}

		/// <summary>
		/// Loads fresh data and lets changeFunc edit it. Only when changeFunc returns true is the
		/// data saved and the tire size and simulator settings re-applied to the live objects.
		/// Every caller in this class returns true, so each of those calls saves.
		/// </summary>
		public void ChangeDeviceSetsDataIf(Func<DeviceSetData, bool> changeFunc)
		{
			var data = DeviceSetsData;
			if (changeFunc(data))
			{
				if (Debug)
					Log.Debug($"DeviceSetsData changed: {JSON.ToJSON(data)}");
				deviceSetsDao.Save(data);
				UpdateSetting(data);
			}
		}

		private void UpdateSetting(DeviceSetData data)
		{
			UpdateBikeDeviceSetSettings(data);
			UpdateSimulatorSettings(data);
		}

		private void UpdateBikeDeviceSetSettings(DeviceSetData data)
		{
			if (BikeDeviceSet == null)
				return;

			try
			{
				// The stored tire size is parsed; a null result leaves the wheel circumference
				// unchanged.
				BikeDeviceSet.TireSize = TireSize.From(data.BikeDeviceSet.TireSize);

				if (BikeDeviceSet.TireSize == null)
					return;
				// For example, a Circumference of 2096 gives 2.096.
				settings.WheelCircumference = BikeDeviceSet.TireSize.Circumference / 1000.0;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Unable to update {nameof(DeviceEnvironment)} with " + $"{nameof(TireSize)} {data.BikeDeviceSet.TireSize}");
			}
		}

		private void UpdateSimulatorSettings(DeviceSetData deviceSetsData)
		{
			// Refreshes the cached simulator values that the property setters compare against.
			useSimulator = deviceSetsData.SimulatorAdapterOn;
			simulatorPower = deviceSetsData.SimulatorPower;
			simulatorConstantPower = deviceSetsData.SimulatorConstantPower;
			if (Debug)
				Log.Debug($"Turn simulator adapter {(useSimulator ? "on" : "off")}");
			// Exactly one of the two Lorvavo adapters is on at a time: the simulator adapter when
			// simulators are enabled, the hardware adapter otherwise.
			if (useSimulator)
			{
				SimulatorDeviceAdapter?.TurnOn();
				LorvaVoDeviceAdapter?.TurnOff();
				LorvaVoSimulatorDeviceAdapter?.TurnOn();
			}
			else
			{
				SimulatorDeviceAdapter?.TurnOff();
				LorvaVoDeviceAdapter?.TurnOn();
				LorvaVoSimulatorDeviceAdapter?.TurnOff();
			}

			DeviceSet.UpdateSimulatorSettings(deviceSetsData);
		}

		private void UpdateDeviceSet()
		{
			ChangeDeviceSetsDataIf(data => {
				if (BikeDeviceSet != null)
					data.BikeDeviceSet = BikeDeviceSetData.From(BikeDeviceSet);
				return true;
			});
		}
		
		private void UpdateLorvavoHwInterface()
		{
			if (!DeviceAdapter.BuildConfig.IsLorvavoApp)
				return;

			ResetDeviceSet();
		}

		private void HandleUserDataChange(UserData user)
		{
			// Weights closer than 1e-5 count as equal, so repeated user messages with the same
			// weight do nothing.
			if (Math.Abs(settings.UserWeight - user.Weight) < 1e-5)
			{
				if (Debug)
					Log.Debug($"UserData changed, {nameof(user.Weight)} value not changed.");
				return;
			}

			try
			{
				settings.UserWeight = user.Weight;
				if (Debug)
					Log.Debug($"{nameof(UserData)} changed, updating {nameof(DeviceEnvironment)}: {nameof(settings.UserWeight)} = {settings.UserWeight}");
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Unable to update {nameof(DeviceEnvironment)}");
			}
		}

		private void CheckDisposed()
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
		}
	}
}
