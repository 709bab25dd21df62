/*
 * Base class for calibration controllers. The constructor starts a timer that calls the subclass's
 * TimerCallback every second, and that callback moves Status forward. IsInProgress summarises
 * Status, and Dispose stops the timer before calling StopCalibration.
 */
using System;
using System.Threading;
using Sydenor.Backend.Device;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device.Calibration
{
    public abstract class BaseCalibrationController
    {
        private readonly Timer timer;

        protected BaseCalibrationController(BaseDevice device, RollDownCalibrationType type)
        {
            if (device == null)
            {
                throw new ArgumentException("Device can not be null");
            }

            // A due time of zero means the first callback can run immediately on a thread-pool
            // thread. Callbacks keep arriving every second until Dispose.
            timer = new Timer(TimerCallback, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
            Device = device;
            Type = type;
        }


        protected abstract void TimerCallback(object state); 


        public virtual void Dispose()
        {
            timer.Dispose();
            StopCalibration();
        }

        public BaseDevice Device { get; }

        public RollDownCalibrationType Type { get; }

        public RollDownCalibrationStatus Status { get; protected set; } = RollDownCalibrationStatus.NotCalibrated;

        public double CalibrationSpeed
        {
            get { return Device.CurrentValue(SydenorAttribute.Speed).Value; }
        }

        public abstract bool StartCalibration();

        public abstract bool StopCalibration();

        /// <summary>
        /// True for the three active phases. NotCalibrated and every other status count as not in
        /// progress.
        /// </summary>
        public bool IsInProgress => Status == RollDownCalibrationStatus.WarmUp ||
                                    Status == RollDownCalibrationStatus.Initializing ||
                                    Status == RollDownCalibrationStatus.InProgress;

    }
}
