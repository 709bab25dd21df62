using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Device.Simulator
{
    /// <summary>
    /// A simulated smart trainer: once a second it records power, cadence, speed and heart rate.
    /// Power wanders within 30 W of the power seed (or stays on it when ConstantPower is set); a
    /// target power command takes the seed's place. Speed follows from the power, the simulated
    /// slope and the rider's weight through the rider physics.
    /// </summary>
    public class SimulatorDevice : BaseDevice
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger(typeof(SimulatorDevice));

        private const int SampleIntervalMs = 1000;
        private const int PowerSpread = 30;

        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugDeviceAdapter;

        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();
        private readonly Random random = new Random();
        private readonly RiderPhysics physics;

        private Timer timer;
        private int? targetPower;
        private double slope;
        private double power;
        private double cadence;
        private double heartRate;
        private double speed;

        public SimulatorDevice(DeviceInfo info, IDeviceEnvironment settings, IEventAggregator messenger = null) : base(info, settings, messenger)
        {
            physics = new RiderPhysics(settings.UserWeight, BikePhysicalModelProperties.DefaultRoad);
            ConnectionStatus = DeviceConnectionStatus.Connected;
            timer = new Timer(new UITimerCallbackMonitor(TimerCallback), null, SampleIntervalMs, SampleIntervalMs);
        }

        /// <summary>
        /// Watts the simulated power stays around; zero or less gives no power.
        /// </summary>
        public int PowerSeed { get; set; } = 150;

        /// <summary>
        /// When set, the power stays exactly on the seed or target.
        /// </summary>
        public bool ConstantPower { get; set; }

        public override CommandType SupportedCommands => CommandType.SetTargetPower | CommandType.SetSimParameters;

        public override IEnumerable<TrainingSample> CurrentValues => values.Values.ToArray();

        public override TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            return values.TryGetValue(attribute, out var sample) ? sample : null;
        }

        /// <summary>
        /// Target power switches to power mode; simulation parameters switch to slope mode, where
        /// the seed drives the power and the slope the speed.
        /// </summary>
        public override bool SendCommand(Command command)
        {
            switch (command.Type)
            {
                case CommandType.SetTargetPower when command.GetTypedParam(out int power):
                    targetPower = power;
                    slope = 0;
                    command.InvokeSuccessAction(power);
                    return true;
                case CommandType.SetSimParameters when command.GetTypedParam(out SimModeParameters parameters):
                    targetPower = null;
                    slope = parameters.Slope;
                    command.InvokeSuccessAction(parameters);
                    return true;
                default:
                    return false;
            }
        }

        protected internal override void Release()
        {
            DisposeTimer();
            base.Release();
        }

        protected override void DoDisposeManaged()
        {
            DisposeTimer();
            base.DoDisposeManaged();
        }

        private void TimerCallback(object state)
        {
            // Catches a callback that was already queued when the timer was disposed.
            if (timer == null)
            {
                return;
            }

            var seed = targetPower ?? PowerSeed;
            if (seed <= 0)
            {
                power = 0;
            }
            else if (ConstantPower)
            {
                power = seed;
            }
            else
            {
                power = VTMath.Clamp(power + random.Next(-10, 11), Math.Max(0, seed - PowerSpread), seed + PowerSpread);
            }

            cadence = power > 0 ? VTMath.Clamp(cadence + random.Next(-3, 4), 75, 95) : 0;
            heartRate = VTMath.Clamp(heartRate + random.Next(-2, 3), 90, 160);
            physics.RiderWeight = Settings.UserWeight;
            speed = physics.CalculateSpeed(speed, power, slope, 0, SampleIntervalMs / 1000.0);

            if (Debug)
            {
                Log.Debug($"Simulator sample: {power} W, {cadence} rpm, {speed:0.00} m/s, {heartRate} bpm");
            }

            RecordValue(SydenorAttribute.Power, power);
            RecordValue(SydenorAttribute.Cadence, cadence);
            RecordValue(SydenorAttribute.Speed, speed);
            RecordValue(SydenorAttribute.HeartRate, heartRate);
        }

        private void RecordValue(SydenorAttribute type, double value)
        {
            var sample = new TrainingSample(type, value, Clock.Now);
            values[type] = sample;
            sampleChanged?.Call(this, sample);
        }

        private void DisposeTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
