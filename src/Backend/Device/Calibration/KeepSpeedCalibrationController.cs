/*
 * Implements the keep-speed calibration step. While Status is WarmUp, each timer tick checks the
 * device's current speed against the Parameters range. Status moves to Initializing once the speed
 * has stayed in range for RequiredTime, and TimeToFinishKeepSpeed reports the remaining wait.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Calibration
{
    public class KeepSpeedCalibrationController : BaseCalibrationController
    {
        public KeepSpeedCalibrationController(BaseDevice device) : base(device, RollDownCalibrationType.KeepSpeed)
        {
        }

        private TimeSpan? timestamp;


        public KeepSpeedCalibrationParameters Parameters { get; private set; }

        /// <summary>
        /// The remaining wait is RequiredTime minus the time since the first in-range sample,
        /// clamped at zero. For example, with RequiredTime of 10 s, a first in-range sample 3 s ago
        /// gives 7 s, and one 12 s ago gives zero.
        /// </summary>
        public TimeSpan TimeToFinishKeepSpeed
        {
            get
            {
                if (timestamp == null)
                {
                    return Parameters.RequiredTime;
                }

                var result = Parameters.RequiredTime - (Clock.Now - timestamp.Value);
                return result > TimeSpan.Zero ? result : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Only WarmUp is handled. The first valid in-range sample (both bounds inclusive) only
        /// records timestamp, and a later tick switches status once the elapsed time reaches
        /// RequiredTime. Out-of-range or invalid samples leave timestamp unchanged.
        /// </summary>
        protected override void TimerCallback(object state)
        {
            switch (Status)
            {
                case RollDownCalibrationStatus.WarmUp:
                    var sample = Device.CurrentValue(SydenorAttribute.Speed);
                    if (sample != null && TrainingSampleValidator.IsValid(sample))
                    {
                        if (Parameters.RequiredSpeedMin <= sample.Value &&
                            sample.Value <= Parameters.RequiredSpeedMax)
                        {
                            if (timestamp == null)
                            {
                                timestamp = Clock.Now;
                            }
                            else if (Clock.Now - timestamp >= Parameters.RequiredTime)
                            {
                                Status = RollDownCalibrationStatus.Initializing;
                            }
                        }
                    }

                    break;
            }
        }

        public override bool StartCalibration()
        {
            return false;
        }

        public override bool StopCalibration()
        {
            return false;
        }
    }
}
