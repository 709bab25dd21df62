/*
 * Drives an ANT combined speed and cadence sensor. Each SpeedAndCadencePageValue feeds its cadence
 * and speed revolutions into two separate Frequency trackers, and each value that is not NaN is
 * scaled and recorded. This device requests no pages, and other page types are ignored.
 */
using NLog;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ant;

namespace Sydenor.Backend.Device.Ant.SpeedAndCadence
{
    public class ScDevice : AntDevice
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private static bool Debug => Log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        private static bool Info => Log.IsInfoEnabled;

        /// <summary>
        /// Separate trackers keep the cadence and speed histories from mixing, since each page
        /// carries both.
        /// </summary>
        private readonly Frequency cadenceFrequency = new Frequency(65535, 65535, 1024);
        private readonly Frequency speedFrequency = new Frequency(65535, 65535, 1024);

        public double Cadence { get; private set; }

        public double Speed { get; private set; }

        public ScDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, Caliburn.Micro.IEventAggregator messenger = null)
            : base(info, settings, hwInterface, messenger)
        {

        }

        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            if (pageValue is SpeedAndCadencePageValue speedAndCadPageValue)
            {
                this.cadenceFrequency.AddNew(speedAndCadPageValue.CadenceRevolution);
                double cadenceValue = this.cadenceFrequency.Value;
                if (!double.IsNaN(cadenceValue))
                {
                    // Cadence is the tracker value times 60. For example, 1.5 gives 90. A NaN
                    // value is skipped and leaves the last Cadence in place.
                    this.Cadence = cadenceValue * 60;
                    RecordValue(SydenorAttribute.Cadence, this.Cadence);
                }

                this.speedFrequency.AddNew(speedAndCadPageValue.SpeedRevolution);
                double speedValue = this.speedFrequency.Value;
                if (!double.IsNaN(speedValue))
                {
                    // Speed is the tracker value times the wheel circumference. For example, 3.0
                    // with 2.1 gives 6.3. A NaN value is skipped.
                    this.Speed = speedValue * this.Settings.WheelCircumference;
                    RecordValue(SydenorAttribute.Speed, this.Speed);
                }
            }
        }
    }
}
