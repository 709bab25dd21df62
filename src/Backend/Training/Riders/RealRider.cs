using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Sample.Power;
using Sydenor.Backend.User;
using Sydenor.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training.Riders {
    /// <summary>
    /// A <see cref="SydenorRider"/> for the local user with real devices and also takes care of the extra logic needed
    /// for when rider is controlled by real devices. This is the steer wheel of an actual human rider.<br/>
    /// All derived classes of this Rider should derive real device data source from the passed in <see cref="DeviceSetManager"/>.
    /// </summary>
    public abstract class RealRider : SydenorRider, IRealRider {
        /// <summary>
        /// Never null after construction: falls back to the IoC container when the settings carry
        /// no manager.
        /// </summary>
        protected readonly DeviceSetManager deviceSetManager;
        /// <summary>
        /// Training time of the last FTP estimate pass, used to run estimates at most once every 10
        /// seconds.
        /// </summary>
        private          double             lastFtpEstimateTimestamp;
        private readonly FtpEstimator       ftpEstimator;

        public bool   UsedSimulators   { get; private set; }
        public string Firstname        { get; }
        public string Lastname         { get; }
        public double Distance         { get; protected set; }
        public virtual double ActivityDistance => Distance;


        public override int CareerLevelIndex       => CareerSession?.CurrentLevelIndex ?? CareerLevelIndexInvalid;
        public          CareerTrainingSession CareerSession { get; }
        public          double         PedallingPoints               => CareerSession?.PedallingPoints ?? 0;

        protected readonly Dictionary<SydenorAttribute, ActivityValuesBuffer> samplesBuffers;

        /// <summary>
        /// Peak-power windows fed to the FTP estimator on every estimate pass, one estimate per
        /// window.
        /// </summary>
        private readonly List<ValuesBufferStatsTimeSpan> ftpEstimatePeakPowers = new() {
            ValuesBufferStatsTimeSpan.TimeSpan1Minute, ValuesBufferStatsTimeSpan.TimeSpan5Minutes, ValuesBufferStatsTimeSpan.TimeSpan20Minutes
        };


        protected RealRider(RealRiderSettings settings) : base(settings) {
            riderId          = settings.RiderId;
            UserId           = settings.UserData.Id;
            Username         = settings.UserData.Username;
            Firstname        = settings.UserData.FirstName;
            Lastname         = settings.UserData.LastName;
            Ftp              = settings.UserData.Ftp;
            Gender           = settings.UserData.Gender;
            SkinColor        = ColorUtils.FromHex(settings.UserData.SkinColor);
            UserColor        = ColorUtils.FromHex(settings.UserData.JerseyColor);
            AvatarUrl        = settings.UserData.AvatarUrl;
            CountryCode      = settings.UserData.CountryCode;
            Team             = settings.UserData.Team;
            // Must be set before CheckAndAddNewAttributesFromDevices below, which reads the device
            // set through this field.
            deviceSetManager = settings.DeviceSetManager ?? IoC.Get<DeviceSetManager>();
            Laps             = new List<Lap>();

            // Must exist before attributes are scanned, since AddAttributeBuffer checks and fills
            // this dictionary.
            samplesBuffers = new Dictionary<SydenorAttribute, ActivityValuesBuffer>();

            // Buffers created here start at zero samples because no buffer exists yet to count
            // from.
            CheckAndAddNewAttributesFromDevices();

            ftpEstimator = settings.FtpEstimator;

            CareerSession = settings.CareerTrainingSession;
        }

        /// <summary>
        /// Initializes the <see cref="samplesBuffers"/> to their actual value.
        /// </summary>
        protected abstract void InitializeSamplesBuffers();

        public double NormalizedPower {
            // NaN when no power buffer exists, so callers can tell "not measured" from a real
            // zero.
            get { return !SupportAttribute(SydenorAttribute.Power) ? double.NaN : PowerBuffer.GetNormalizedPower(); }
        }

        public double TrainingStressScore {
            get { return !SupportAttribute(SydenorAttribute.Power) ? double.NaN : PowerBuffer.GetTrainingStressScore(Ftp); }
        }

        public double IntensityFactor {
            get { return !SupportAttribute(SydenorAttribute.Power) ? double.NaN : PowerBuffer.GetIntensityFactor(Ftp); }
        }

        public double CareerIntensityFactor { get; private set; }

        public double Work {
            get { return !SupportAttribute(SydenorAttribute.Power) ? double.NaN : PowerBuffer.GetWork(); }
        }

        public double BurnedKCal {
            get { return !SupportAttribute(SydenorAttribute.Power) ? double.NaN : PowerBuffer.GetBurnedKCal(); }
        }

        public override string NameShort { get { return Username; } }
        public override string NameLong {
            get { return Username; }
        }

        public List<Lap> Laps { get; }

        public double EstimatedFtp { get { return CareerSession?.EstimatedFtp ?? 0d; } }

        public double CareerFtp { get { return CareerSession?.CareerFtp ?? 0d; } }

        public Dictionary<SydenorAttribute, ActivityValuesBuffer> SamplesBuffers {
            get { return samplesBuffers; }
        }

        public ActivityPowerBuffer PowerBuffer {
            // Null when power is not supported or the stored buffer is not an ActivityPowerBuffer.
            get { return GetSamplesBuffer(SydenorAttribute.Power) as ActivityPowerBuffer; }
        }
        
        /// <summary>
        /// Returns the number of samples in our sample buffer
        /// </summary>
        /// <returns>Returns the number of samples in our sample buffer</returns>
        protected virtual int GetSampleCount() {
            // The distance buffer is the reference count for how many seconds have been recorded;
            // with no distance buffer the count is 0.
            if (samplesBuffers.TryGetValue(SydenorAttribute.Distance, out var distance))
                return distance.Count;
            return 0;
        }

        public double GetPeakPower(TimeSpan interval) {
            return !SupportAttribute(SydenorAttribute.Power) ? double.NaN : PowerBuffer.GetPeakPower(interval);
        }

        public override double GetCurrentValue(SydenorAttribute attribute) {
            switch (attribute) {
                case SydenorAttribute.Distance:
                    return Distance;

                case SydenorAttribute.Speed:
                    return Speed;

                default:
                    // Sticky flag: once any simulator source is seen it stays true for the rest of
                    // the ride.
                    if (deviceSetManager.DeviceSet.SourceDevices.Any(device => device.DeviceInfo.Interface == ConnectionInterface.Simulator)) {
                        UsedSimulators = true;
                    }

                    var sample = deviceSetManager.GetSample(attribute);
                    // Missing or invalid device samples become NaN rather than zero, so statistics
                    // can skip them.
                    return sample != null && TrainingSampleValidator.IsValid(sample) ? sample.Value : double.NaN;
            }
        }

        protected virtual double GetCurrentActivityValue(SydenorAttribute attribute) {
            return GetCurrentValue(attribute);
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime) {
            if (!ShouldUpdateCurrentValues(deltaTrainingTime))
                return;

            UpdateSydenorPoints(deltaTrainingTime);
        }

        protected virtual void UpdateSydenorPoints(double deltaTrainingTime) {
            // Points only accrue for steps above 0 and up to 1 second, and only with a career
            // session and a power buffer.
            if (deltaTrainingTime <= 0 || deltaTrainingTime > 1 || CareerSession == null || PowerBuffer == null)
                return;

            CareerSession.UpdateInRidePoints(PowerBuffer, deltaTrainingTime, out var intensityFactor);
            CareerIntensityFactor = intensityFactor;
        }

        protected double CalculateCurrentSpeedRunning() {
            if (deviceSetManager.GetSample(SydenorAttribute.Speed) is { } speedSample && TrainingSampleValidator.IsValid(speedSample))
                return speedSample.Value;
            return 0.0;
        }

        private void UpdateEstimatedFtp(double trainingTime) {
            // Throttled to one pass per 10 seconds of training time, e.g. calls at 5, 12 and 18
            // seconds only run at 12, then next at 22 or later.
            if (trainingTime - lastFtpEstimateTimestamp < 10d || ftpEstimator == null || PowerBuffer == null)
                return;

            foreach (var timeSpan in ftpEstimatePeakPowers) {
                var ftp = ftpEstimator.EstimateFtp(timeSpan, PowerBuffer.GetPeakPower(timeSpan));
                // A NaN estimate, for example from an empty or too-short window, is skipped, so
                // the session keeps its previous value.
                if (!double.IsNaN(ftp)) {
                    CareerSession?.UpdateEstimatedFtp(ftp);
                }
            }

            lastFtpEstimateTimestamp = trainingTime;
        }


        /// <summary>
        /// Updates the progress for all achievements
        /// </summary>
        protected virtual void UpdateAchievements() {
            // Called once per recorded sample, so the time achievement advances by 1 for each
            // one-second sample.
            CareerSession.UpdateAchievements(Career.Achievements.CareerAchievementSampleAttribute.Time,
                                             new Dictionary<string, double> { { "sample", 1.0 } });

            CareerSession.UpdateAchievements(Career.Achievements.CareerAchievementSampleAttribute.KCal,
                                             new Dictionary<string, double> {
                                                 { "sample", BurnedKCal }
                                             });
        }

        public override bool SupportAttribute(SydenorAttribute attribute) { return samplesBuffers.ContainsKey(attribute); }

        public ActivityValuesBuffer GetSamplesBuffer(SydenorAttribute attribute) { return samplesBuffers.GetValueOrDefault(attribute); }

        public Lap Lap(double movingTime, double totalTime) {
            double elapsedTimeStart  = 0;
            double movingTimeStart   = 0;
            double distanceTimeStart = 0;
            
            // Each lap starts where the previous lap ended, and the first lap starts at zero.
            if (Laps.Count > 0) {
                var lastLap = Laps.Last();
                elapsedTimeStart  = lastLap.EndOffsetMovingTime;
                movingTimeStart   = lastLap.EndOffsetElapsedTime;
                distanceTimeStart = lastLap.EndDistance;
            }
            
            // Lap names are numbered from 1 in the order they were added.
            var newLap = new Lap($"Lap {Laps.Count + 1}", elapsedTimeStart, movingTimeStart, movingTime, totalTime, distanceTimeStart, Distance);
            Laps.Add(newLap);
            return newLap;
        }

        private void AddCurrentValueToBuffers() {
            foreach (var attribute in samplesBuffers.Keys) {
                var currentValue = GetCurrentActivityValue(attribute);
                samplesBuffers[attribute].Add(currentValue);
            }

            if (CareerSession != null)
                UpdateAchievements();
        }

        private void UpdateSamplesBuffers(double trainingTime) {
            // Fills whole seconds that were skipped, e.g. 3 samples at training time 6.4 adds
            // placeholders for seconds 3 and 4, and the real value goes in next.
            for (var i = GetSampleCount(); i < (int)trainingTime - 1; i++) {
                AddInvalidValueToBuffers();
            }

            // Tops up with real values until the sample count reaches the whole seconds elapsed.
            TryAddCurrentValueToBuffers((int)trainingTime);
        }

        /// <summary>
        /// Adds an invalid value to the samplesBuffers
        /// </summary>
        private void AddInvalidValueToBuffers() {
            foreach (var attribute in samplesBuffers.Keys) {
                // Device readings are NaN for missed seconds and speed is 0, while other
                // attributes such as distance carry their current value forward.
                var currentValue = attribute switch {
                    SydenorAttribute.HeartRate or SydenorAttribute.Cadence or SydenorAttribute.Power => double.NaN,
                    SydenorAttribute.Speed                                                       => 0.0,
                    _                                                                          => GetCurrentActivityValue(attribute)
                };
                samplesBuffers[attribute].Add(currentValue);
            }
        }

        /// <summary>
        /// Tries to add new samples to the back, until either it matches the trainingTime or until
        /// the number of attribute samples is bigger than the trainingTime
        /// </summary>
        /// <param name="trainingTime">The elapsed time of our timer</param>
        protected void TryAddCurrentValueToBuffers(int trainingTime) {
            for (var i = GetSampleCount(); i < trainingTime; i++) {
                AddCurrentValueToBuffers();
            }
        }
        
        /// <summary>
        /// Updates the state of the rider
        /// </summary>
        public override void Update(double trainingTime) {
            base.Update(trainingTime);

            // the deviceSet potentially can contain new attributes after a new device was added
            // We add corresponding samplesBuffer if they're not exists
            CheckAndAddNewAttributesFromDevices();

            UpdateSamplesBuffers(trainingTime);
            UpdateEstimatedFtp(trainingTime);
        }

        public virtual void Finish(double finishTime) {
            //Adds the last update of current value to the buffers when the training is finished
            AddCurrentValueToBuffers();
        }

        /// <summary>
        /// Resets the moving average stats of all buffers for the indices matching the filter
        /// </summary>
        /// <param name="filter"></param>
        public void ResetMovingAverageStats(Func<int, bool> filter) {
            samplesBuffers.ForEach(_ => _.Value.ResetMovingAvgStats(filter));
        }

        /// <summary>
        /// Adds an attribute buffer to our samplesBuffer
        /// If the attribute is a power buffer, we add a power buffer.
        /// otherwise we add an activity values buffer.
        /// </summary>
        /// <param name="attribute"></param>
        public void AddAttributeBuffer(SydenorAttribute attribute) {
            // Duplicate adds are ignored, so repeated scans keep the existing buffer and its
            // history.
            if (samplesBuffers.ContainsKey(attribute)) return;

            if (attribute == SydenorAttribute.Power) {
                // New buffers are sized to the current sample count so they stay index-aligned
                // with buffers created earlier.
                samplesBuffers.Add(attribute, new ActivityPowerBuffer(GetSampleCount()));
            }
            else {
                samplesBuffers.Add(attribute, new ActivityValuesBuffer(GetSampleCount()));
            }
        }

        /// <summary>
        /// Checks the newly added attributes. If they exists in the deviceSet, but does not exist in the samplesBuffer.
        /// Therefore we add a new sampleBuffer.
        /// </summary>
        private void CheckAndAddNewAttributesFromDevices() {
            var newSupportedAttributes =
                deviceSetManager.DeviceSet.SupportedAttributes.Where(x => x != SydenorAttribute.Speed && !samplesBuffers.ContainsKey(x));
            foreach (var attribute in newSupportedAttributes) {
                AddAttributeBuffer(attribute);
            }
        }


        /// <summary>
        /// Calculates whether the xValue should be updated.
        /// Sim devices can send time values that are 0 or larger then 1 second.
        /// We don't want to modify values at that point.
        /// </summary>
        /// <param name="deltaTrainingTime">The time itself</param>
        /// <returns>Returns true, the xValue should be updated, otherwise false</returns>
        protected static bool ShouldUpdateCurrentValues(double deltaTrainingTime) {
            // A step of exactly 1 second is taken, as in the check in UpdateSydenorPoints.
            return deltaTrainingTime > 0 && deltaTrainingTime <= 1;
        }
    }
}
