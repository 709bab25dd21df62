/*
 * Simulates a Lorvavo trainer. While it is on, a one-second timer raises DataChangedEvent with
 * power, cadence, heart rate and speed; each is a bounded random walk kept in the values
 * dictionary. The Read methods both advance and return a walk, so every timer tick and every
 * direct Read call moves the value one step. TurnOff and TurnOn stop and restart the timer along
 * with TgState. Training, resistance and distance calls only log or do nothing, and the mode
 * reported by IsRun and IsBike comes from configuration.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Utils;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.LorvaVo.HwInterface.Simulator {
	[UsedImplicitly]
	public class TgSimulatorHwInterface : BaseTgHwInterface {
		private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugTgAdapter;
		
		private Timer timer;

		private WeakEvent<DataChangedCallback> dataChangedEvent;
		private WeakEvent<OnReadyCallback> onReadyEvent;

		public override event DataChangedCallback DataChangedEvent {
			add => dataChangedEvent += value;
			remove => dataChangedEvent -= value;
		}

		public override event OnReadyCallback OnReadyEvent {
			add => onReadyEvent += value;
			remove => onReadyEvent -= value;
		}

		private TgState tgState;

		public override TgState TgState => tgState;

		private readonly Random randomGenerator = new Random();
		/// <summary>
		/// Centre of the simulated power band: power wanders within PowerSeed ± 30, floored at 0. A
		/// seed of zero or less switches to a fixed default.
		/// </summary>
		public int PowerSeed { get; set; } = 100;

		private readonly Dictionary<SydenorAttribute, double?> values = new Dictionary<SydenorAttribute, double?>();

		public TgSimulatorHwInterface() {
			tgState = TgState.On;
			SetupTimer();
		}

		protected override void DoDispose() {
			DisposeTimer();

			dataChangedEvent?.RemoveAllHandlers();
			onReadyEvent?.RemoveAllHandlers();

			tgState = TgState.Off;
		}

		public override bool IsRun() {
			return AppConfig.UseTgSimulatorRun;
		}

		public override bool IsBike() {
			return !AppConfig.UseTgSimulatorRun;
		}

		public override bool IsReady() {
			return TgState == TgState.On;
		}

		public override string GetSwVersion() {
			return "1.2.3";
		}

		public override string GetLowKitFwVersion() {
			return "4.5.6";
		}

		public override string GetFirmwareVersion() {
			return "7.8.9";
		}

		public override string GetSerialNumber() {
			return "Simulator";
		}

		public override void StartTraining() {
			if (Debug) {
				Log.Debug("Start training");
			}
		}

		public override void PauseTraining() {
			if (Debug) {
				Log.Debug("Pause training");
			}
		}

		public override void ResumeTraining() {
			if (Debug) {
				Log.Debug("Resume training");
			}
		}

		public override void StopTraining() {
			if (Debug) {
				Log.Debug("Stop training");
			}
		}

		public override int ReadPower() {
			// Returns the attribute's default without touching the stored walk, so raising the
			// seed again resumes from the last simulated value.
			if (PowerSeed <= 0) {
				return (int)SydenorAttribute.Power.DefaultValue();
			}

			return (int)UpdateValue(SydenorAttribute.Power, -10, 9, Math.Max(0, PowerSeed - 30), PowerSeed + 30);
		}

		public override int ReadCadence() {
			return (int)UpdateValue(SydenorAttribute.Cadence, -3, 4, 40, 70);
		}

		public override double ReadSpeed() {
			return UpdateValue(SydenorAttribute.Speed, -2, 3, 3, 15);
		}

		public override int ReadHeartRate() {
			return (int)UpdateValue(SydenorAttribute.HeartRate, -3, 4, 70, 210);
		}

		/// <summary>
		/// Random.Next excludes its upper bound, so a step runs from nextMin to nextMax − 1, which
		/// is −10 to 8 for power. An attribute with no stored value starts from 0 and is clamped
		/// straight to min. With seed 100 the first power read is clamp(0 + step, 70, 130) = 70,
		/// and the first cadence read is 40.
		/// </summary>
		private double UpdateValue(SydenorAttribute attribute, int nextMin, int nextMax, double min, double max) {
			var val = values.GetValueOrDefault(attribute) ?? 0;
			val = VTMath.Clamp(val + randomGenerator.Next(nextMin, nextMax), min, max);
			values[attribute] = val;

			return val;
		}

		public override void SetPower(int power) {
		}

		public override void SetSimulation(double slope, double cwr, double crr) {
		}

		public override void SetDistance(double distanceMeters) {
		}

		public void TurnOff() {
			if (tgState == TgState.Off) {
				return;
			}

			tgState = TgState.Off;
			DisposeTimer();
		}

		public void TurnOn() {
			if (tgState != TgState.Off) {
				return;
			}

			tgState = TgState.On;
			SetupTimer();
		}

		/// <summary>
		/// A due time of 0 fires the first callback at once, then every 1000 ms. Any existing timer
		/// is disposed first, so two timers from this method never raise events together.
		/// </summary>
		private void SetupTimer() {
			if (timer != null) {
				Log.Error("Timer not null, disposing and recreating");
				DisposeTimer();
			}
			
			timer = new Timer(new UITimerCallbackMonitor(TimerCallback), null, 0, 1000);
		}

		private void DisposeTimer() {
			if (timer != null) {
				timer.Dispose();
				timer = null;
			}
		}

		private void TimerCallback(object state) {
			// Skips a tick that fires after TurnOff or disposal has cleared the timer.
			if (timer == null) {
				return;
			}

			dataChangedEvent?.Call(this, ReadPower(), ReadCadence(), ReadHeartRate(), ReadSpeed());
		}
		
		private static readonly ILogger Log = SydenorLogger.GetLogger();
	}
}
