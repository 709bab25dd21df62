/*
 * Represents the Lorvavo trainer as a device. On construction it subscribes to the interface's
 * DataChangedEvent, then stores each reading as the latest TrainingSample per attribute and
 * notifies listeners. Commands must pass a connected-and-supported check before going to the
 * interface. Target power and simulation parameters are sent only when they differ from what the
 * device last received, or when more than 3 seconds have passed since the last send. powerOnDevice
 * and simModeParamsOnDevice are kept mutually exclusive, so switching between the two modes always
 * forces a send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.LorvaVo.HwInterface;
using Sydenor.Backend.Device.LorvaVo.HwInterface.Simulator;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device.Commands.Extensions;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using NLog;

namespace Sydenor.Backend.Device.LorvaVo {
	public class LorvaVoDevice : BaseDevice {
		/// <summary>
		/// Time of the last SetPower or SetSimulation call. It is null until the first one, so the
		/// first resistance command always goes out.
		/// </summary>
		private TimeSpan? lastResistanceSend;
		private readonly CommandType supportedCommands;
		private int? powerOnDevice;
		private SimModeParams simModeParamsOnDevice;

		private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();

		private readonly ITgHwInterface hwInterface;

		private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugTgAdapter;
		private static readonly ILogger Log = SydenorLogger.GetLogger();

		private static TimeSpan PreventIdleTimeSpan => TimeSpan.FromSeconds(3);

		public LorvaVoDevice(DeviceInfo info, [NotNull] IDeviceEnvironment settings, [NotNull] ITgHwInterface hwInterface,
			[CanBeNull] IEventAggregator messenger = null) : base(info, settings, messenger) {
			this.hwInterface = hwInterface ?? throw new ArgumentNullException(nameof(hwInterface));
			supportedCommands |= CommandType.SetTargetPower | CommandType.SetSimParameters | CommandType.StartTraining | CommandType.PauseTraining |
			                     CommandType.ResumeTraining | CommandType.StopTraining;

			ConnectIfPossible();

			if (Debug) {
				Log.Debug("LorvaVoDevice created");
			}
		}

		/// <summary>
		/// Attributes without a sample are skipped, so this stays empty until the first data event.
		/// </summary>
		public override IEnumerable<TrainingSample> CurrentValues => SupportedAttributes.Select(CurrentValue).Where(x => x != null);

		public override TrainingSample CurrentValue(SydenorAttribute attribute) {
			return values.GetValueOrDefault(attribute);
		}

		public override CommandType SupportedCommands => supportedCommands;

		protected internal override void Release() {
			Disconnect();

			base.Release();
		}

		/// <summary>
		/// Acts only from a connected or connecting state, so repeated calls unsubscribe and stop
		/// training just once.
		/// </summary>
		private void Disconnect() {
			if (ConnectionStatus != DeviceConnectionStatus.Disconnected && ConnectionStatus != DeviceConnectionStatus.Released) {
				ConnectionStatus = DeviceConnectionStatus.Disconnected;
				hwInterface.DataChangedEvent -= OnDataChangedEvent;
				hwInterface.StopTraining();
			}
		}

		/// <summary>
		/// Both checks log a warning, and SendCommand adds an error line when either one fails.
		/// </summary>
		private bool CheckDeviceCanSendCommand(Command command) {
			var type = command.Type;
			if (ConnectionStatus != DeviceConnectionStatus.Connected) {
				Log.Warn($"Trying to send command {type}, device not ready. " + "Device: LorvaVoDevice " + $"State: {ConnectionStatus}");
				return false;
			}

			if (!SupportsCommands(type)) {
				Log.Warn($"Trying to send command {type}, command not supported. " +
				         "Device: LorvaVoDevice Supported commands: " + SupportedCommands.ToLogString());
				return false;
			}

			return true;
		}

		public override bool SendCommand(Command command) {
			if (!CheckDeviceCanSendCommand(command)) {
				Log.Error($"Command can not be send {command.Type}");
				return false;
			}

			switch (command.Type) {
				case CommandType.SetTargetPower: return SetTargetPower(command);
				case CommandType.SetSimParameters: return SetTargetSim(command);
				case CommandType.StartTraining:
					hwInterface.StartTraining();
					return true;
				case CommandType.PauseTraining:
					hwInterface.PauseTraining();
					return true;
				case CommandType.ResumeTraining:
					hwInterface.ResumeTraining();
					return true;
				case CommandType.StopTraining:
					hwInterface.StopTraining();
					return true;

				default: return false;
			}
		}

		/// <summary>
		/// Has an effect only when the interface is the simulator; any other interface is left
		/// unchanged.
		/// </summary>
		public void TrySetSimulatorPowerSeed(int seed) {
			if (hwInterface is TgSimulatorHwInterface s) {
				s.PowerSeed = seed;
			}
		}

		public void SetDistanceToDevice(double distanceMeters) {
			hwInterface.SetDistance(distanceMeters);
		}

		/// <summary>
		/// Success is reported with the requested power even when the send was skipped as
		/// unchanged. A parameter that is not an int logs a once-per-app warning and returns false.
		/// </summary>
		private bool SetTargetPower(Command command) {
			if (command.GetTypedParam(out int power)) {
				if (NeedsSendResistance(powerOnDevice, power)) {
					if (Debug) {
						Log.Debug($"Setting power: {power}");
					}

					hwInterface.SetPower(power);
					powerOnDevice = power;
					simModeParamsOnDevice = null;
					lastResistanceSend = Clock.Now;
				}

				command.InvokeSuccessAction(power);
				return true;
			}

			WarnCommandParamMismatch(command, typeof(int));
			return false;
		}

		private bool SetTargetSim(Command command) {
			if (command.GetTypedParam(out SimModeParameters param)) {
				var sim = new SimModeParams(param, Settings);
				if (NeedsSendResistance(simModeParamsOnDevice, sim)) {
					if (Debug) {
						Log.Debug($"Setting slope: {param.Slope}");
					}

					hwInterface.SetSimulation(param.Slope, param.WindResistanceCoefficient, Settings.RollingResistanceCoefficient);
					powerOnDevice = null;
					simModeParamsOnDevice = sim;
					lastResistanceSend = Clock.Now;
				}

				// simModeParamsOnDevice is non-null here: if NeedsSendResistance returned false,
				// the stored value was already non-null. The success action reports the slope and
				// wind values held for the device.
				command.InvokeSuccessAction(new SimModeParameters(simModeParamsOnDevice.Slope, simModeParamsOnDevice.WindResistanceCoefficient));
				return true;
			}

			WarnCommandParamMismatch(command, typeof(SimModeParameters));
			return false;
		}

		private void WarnCommandParamMismatch(Command command, Type expectedParamType) {
			Log.OncePerApp(nameof(LorvaVoDevice), command.Type, expectedParamType, "mismatch")
				?.Warn($"Command {command.Type} parameter type mismatch, " + $"expected {expectedParamType} got {command.Parameters.GetType()}\n" +
				       nameof(LorvaVoDevice));
		}

		private void RecordValue(SydenorAttribute type, double value) {
			var newSample = new TrainingSample(type, value, Clock.Now);
			values[type] = newSample;
			sampleChanged?.Call(this, newSample);
		}

		/// <summary>
		/// Sends when nothing is recorded yet, when the value changed (object.Equals), or when more
		/// than PreventIdleTimeSpan has passed. Example: power 200 is sent at 10 s. Another 200 at
		/// 12 s is skipped (2 s, equal value), but at 13.5 s it is sent again (3.5 s &gt; 3 s). A
		/// request for 210 at 11 s is sent at once.
		/// </summary>
		private bool NeedsSendResistance<T>(T actual, T newValue) {
			if (actual == null || !lastResistanceSend.HasValue) {
				return true;
			}

			return Clock.Now - lastResistanceSend.Value > PreventIdleTimeSpan || !Equals(actual, newValue);
		}

		/// <summary>
		/// Status moves from Connecting to Connected around the subscription, and the hardware
		/// fields are then filled. The firmware field gets the low-kit firmware version.
		/// </summary>
		private void ConnectIfPossible() {
			if (ConnectionStatus != DeviceConnectionStatus.Disconnected) {
				return;
			}

			ConnectionStatus = DeviceConnectionStatus.Connecting;

			hwInterface.DataChangedEvent += OnDataChangedEvent;

			ConnectionStatus = DeviceConnectionStatus.Connected;
			DeviceHwData.FwRevision = hwInterface.GetLowKitFwVersion();
			DeviceHwData.SwRevision = hwInterface.GetSwVersion();
			DeviceHwData.Serial = hwInterface.GetSerialNumber();

		}

		/// <summary>
		/// The arguments come as power, cadence, heart rate, speed, the order in which the
		/// simulator raises the event. Each reading becomes its own sample stamped with the current
		/// clock time.
		/// </summary>
		private void OnDataChangedEvent(ITgHwInterface source, int power, int cadence, int hr, double speed) {
			if (Debug) {
				Log.Debug("DataChanged");
			}

			RecordValue(SydenorAttribute.Power, power);
			RecordValue(SydenorAttribute.Cadence, cadence);
			RecordValue(SydenorAttribute.Speed, speed);
			RecordValue(SydenorAttribute.HeartRate, hr);
		}
	}
}
