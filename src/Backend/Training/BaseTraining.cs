/*
 * Runs one training session as a state machine that moves from Prepared through Running and Paused
 * to Finished, and drives the timer, the device set and the main rider on each transition. Update,
 * when called, advances the riders and pushes resistance to the devices at throttled intervals. In
 * the Lorvavo build it also pushes distance, and it backs up the activity every 30 of Time. Saves
 * go through SaveActivity, which chains each save behind the previous one via activitySavingTask.
 * Finish triggers a final save with optional upload, and upload status messages for the current
 * LocalId update ActivityUpload. Subclasses supply the resistance logic and may add or remove
 * extra riders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Platform;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.Training.Message;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Timer;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.Threading;
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// TMainRider must also be a TRider, which lets the main rider be stored in allRiders next to
    /// the other riders.
    /// </summary>
    public abstract class BaseTraining<TMainRider, TRider> : EventAggregatorSubscriber, ITraining, IHandle<ActivityUploadStatusMessage>
        where TMainRider : TRider, IRealRider
        where TRider : IRider
    {
        public bool ShouldSaveActivity { get; set; } = true;

        /// <summary>
        /// Minimum TotalTime gaps between resistance pushes (1) and distance pushes (2), in the
        /// timer's units.
        /// </summary>
        private const double MinResistanceSetInterval = 1.0f;
        private const double MinDistanceSetInterval = 2.0f;

        private static readonly ILogger Log = SydenorLogger.GetLogger();
        public const int DefaultActivityMinDuration = 30;

        private const int ActivityBackupInterval = 30 /* 30 secs */ ;

        private readonly IActivityManager activityManager;
        private readonly ISignalRAppStateProvider appStateProvider;

        /// <summary>
        /// Starting at double.MinValue makes the first interval check after the training starts
        /// pass at once.
        /// </summary>
        private double LastResistanceSetTimeStamp { get; set; } = double.MinValue;
        private double LastDistanceSetTimeStamp { get; set; } = double.MinValue;

        private readonly Dictionary<int, TRider> allRiders = new Dictionary<int, TRider>();

        protected readonly DeviceSetManager deviceSetManager;

        protected readonly IBuildConfig buildConfig;

        public bool AllowActivityImport { get; protected set; } = true;

        /// <summary>
        /// Stays default until the first save completes, so later saves and backups reuse the same
        /// LocalId; it is cleared again once an upload succeeds.
        /// </summary>
        private Guid activityLocalId;
        private ActivityData savedActivity;
        /// <summary>
        /// Starts completed so the first save does not wait; each later save awaits this task
        /// first.
        /// </summary>
        private Task activitySavingTask = Task.CompletedTask;
        /// <summary>
        /// Held in whole units of Time and starting at 0, so the first backup happens once
        /// (int)Time exceeds 30, for example at Time 31.
        /// </summary>
        private int lastActivityBackupTime;

        /// <summary>
        /// Services are resolved from the IoC container, so they must be registered before a
        /// training is created; the main rider is registered under its Id immediately.
        /// </summary>
        protected BaseTraining(TMainRider rider, Guid trainingSessionId)
        {
            SessionId = trainingSessionId;
            Pauses = new List<Pause>();
            Timer = new TrainingTimer();

            State = TrainingState.Prepared;

            MainRider = rider;
            allRiders.Add(MainRider.Id, MainRider);

            deviceSetManager = IoC.Get<DeviceSetManager>();
            buildConfig = IoC.Get<IBuildConfig>();
            activityManager = IoC.Get<IActivityManager>();
            appStateProvider = IoC.Get<ISignalRAppStateProvider>();
        }

        public ActivityUploadState ActivityUpload { get; private set; }



        public TMainRider MainRider { get; }

        public IEnumerable<TRider> AllRiders => allRiders.Values;

        public event Action<ITraining> StateChanged = (a) => { };

        public event Action<TRider> RiderAdded = (a) => { };

        public event Action<int> RiderRemoved = (a) => { };

        public event Action SavingActivity = () => { };

        public double TotalTime {
            get {
                // After Finish the timer is paused and the value captured just before that pause
                // is returned, so TotalTime stays frozen.
                return IsFinished ? totalTime : Timer.TotalTime;
            }
        }

        public double TotalPauseTime => Pauses.Sum(pause => pause.Duration);

        public double MovingTime => MainRider.TrainingTime;

        private List<Pause> Pauses { get; }

        public CareerTrainingSession CareerSession => MainRider.CareerSession;

        private TrainingState state;
        private double totalTime;

        public TrainingState State {
            get {
                return state;
            }

            // The message is published and StateChanged is raised only on an actual change;
            // assigning the current state does nothing.
            private set {
                if (value != state) {
                    state = value;
                    messenger.PublishOnBackgroundThread(new TrainingStateChangedMessage(state));
                    StateChanged(this);
                }
            }
        }

        public DateTime StartTimeUtc { get; protected set; }

        public TrainingTimer Timer { get; }

        public double Time => Timer.Time;

        public bool IsPrepared => State == TrainingState.Prepared;

        public bool IsRunning => State == TrainingState.Running;

        public bool IsPaused => State == TrainingState.Paused;

        public bool IsFinished => State == TrainingState.Finished;

        public bool InProgress => IsRunning || IsPaused;

        public int MinActivityDuration => DefaultActivityMinDuration;

        public Guid ActivityLocalId => activityLocalId;

        protected Guid SessionId { get; }

        /// <summary>
        /// Only a Prepared training can start; any later call returns false without touching the
        /// timer or devices.
        /// </summary>
        public virtual bool Start()
        {
            if (!IsPrepared)
            {
                return false;
            }

            StartTimeUtc = DateTime.UtcNow;

            Timer.Start();
            State = TrainingState.Running;
            deviceSetManager.StartTraining();

            CareerSession?.Start();

            return true;
        }

        public bool Pause()
        {
            if (!IsRunning)
            {
                return false;
            }

            Timer.Pause();
            State = TrainingState.Paused;
            deviceSetManager.PauseTraining();
            return true;
        }

        /// <summary>
        /// Accepted only while Paused; returns false otherwise.
        /// </summary>
        public bool Resume()
        {
            if (!IsPaused)
            {
                return false;
            }

            // The pause record is read from the timer before Timer.Resume, because TotalTime minus
            // LastPauseTotalTime is the pause length only while the timer is still paused.
            var pauseTimestamp = Timer.LastPauseTime;
            var pauseTotalTimestamp = Timer.LastPauseTotalTime;
            var pauseDuration = Timer.TotalTime - Timer.LastPauseTotalTime;

            var pause = new Pause(pauseTimestamp, pauseTotalTimestamp, pauseDuration);
            Pauses.Add(pause);

            Timer.Resume();
            State = TrainingState.Running;

            // Resets moving-average windows that the pause covers by more than 10 percent: a pause
            // of 5 against a window of 30 gives 0.17 and resets, while against a window of 60 it
            // gives 0.08 and the window is kept.
            MainRider.ResetMovingAverageStats(windowSize => {
                return pauseDuration / windowSize > 0.1;
            });

            deviceSetManager.ResumeTraining();
            return true;
        }

        public bool Finish()
        {
            if (!IsRunning && !IsPaused)
            {
                return false;
            }

            // TotalTime is captured before the timer pauses and before State becomes Finished, so
            // TotalTime switches to the frozen value without a jump.
            totalTime = Timer.TotalTime;
            Timer.Pause();
            State = TrainingState.Finished;

            deviceSetManager.StopTraining();

            MainRider.Finish(Time);

            // CareerSession must be terminated after MainRider.Finish,
            // so the Workout is reset
            CareerSession?.Terminate();

            // Trainings shorter than 30 of Time are not saved on finish; the save is started
            // without being awaited and uploads only when AllowActivityImport is set.
            if (Time >= MinActivityDuration)
            {
                SaveActivity(allowUpload: AllowActivityImport).AsyncCall();
            }

            return true;
        }

        /// <summary>
        /// Status for any other activity is ignored. On Success the local id is cleared, so the
        /// next CreateActivity does not carry the uploaded LocalId.
        /// </summary>
        void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            if (activityLocalId != message.ActivityLocalId)
            {
                return;
            }

            this.ActivityUpload = message.State;

            if (message.State == ActivityUploadState.Success)
            {
                this.activityLocalId = default;
            }
        }

        protected abstract bool UpdateResistanceCycling([NotNull] ResistanceController controller);

        private bool ShouldUpdateResistance()
        {
            if (!InProgress)
            {
                return false;
            }

            // LastResistanceSetTimeStamp moves only when UpdateResistance succeeds, so a failed
            // push is retried on the next Update instead of after a full interval.
            return TotalTime - LastResistanceSetTimeStamp >= MinResistanceSetInterval;
        }

        protected virtual bool ShouldUpdateDistance()
        {
            if (!InProgress)
            {
                return false;
            }

            return TotalTime - LastDistanceSetTimeStamp >= MinDistanceSetInterval;
        }

        public Lap Lap()
        {
            return MainRider.Lap(Time, TotalTime);
        }

        /// <summary>
        /// Resistance is limited to one push per 1.0 of TotalTime and distance to one per 2.0; the
        /// app state is refreshed on every call.
        /// </summary>
        public virtual void Update()
        {
            UpdateRiders();

            if (ShouldUpdateResistance() && UpdateResistance())
            {
                LastResistanceSetTimeStamp = TotalTime;
            }

            UpdateDistanceToDeviceIfNeeded();

            BackupActivityIfNeeded();

            appStateProvider?.UpdateTrainingRideData(this);
        }

        protected virtual void UpdateRiders()
        {
            if (!InProgress) return;

            var relativeTime = Time;
            MainRider.Update(relativeTime);
        }

        /// <summary>
        /// Null riders and ids already present are ignored, and RiderAdded fires only for an actual
        /// insertion.
        /// </summary>
        protected virtual void AddRider(TRider rider)
        {
            if (rider == null || allRiders.ContainsKey(rider.Id)) return;

            allRiders.Add(rider.Id, rider);
            RiderAdded(rider);
        }

        /// <summary>
        /// The rider's LoadingStopper is cancelled before the rider is removed; unknown ids do
        /// nothing.
        /// </summary>
        protected void RemoveRider(int riderId)
        {
            if (allRiders.ContainsKey(riderId))
            {
                allRiders[riderId].LoadingStopper.Cancel();
                allRiders.Remove(riderId);
                RiderRemoved(riderId);
            }
        }

        /// <summary>
        /// Returns false when there is no bike device set or resistance controller, which keeps the
        /// resistance timestamp from advancing.
        /// </summary>
        private bool UpdateResistance()
        {
            return deviceSetManager.BikeDeviceSet?.ResistanceController != null &&
                   UpdateResistanceCycling(deviceSetManager.BikeDeviceSet.ResistanceController);
        }

        private void UpdateDistanceToDeviceIfNeeded()
        {
            // Only the Lorvavo build pushes distance to the machine.
            if (!buildConfig.IsLorvavoApp)
            {
                return;
            }

            if (!ShouldUpdateDistance())
            {
                return;
            }

            //Set distance to device if possible
            if (deviceSetManager.DeviceSet.GetSources()
                    .FirstOrDefault(d => d is Sydenor.Backend.Device.LorvaVo.LorvaVoDevice) is Sydenor.Backend.Device.LorvaVo.LorvaVoDevice
                techno)
            {
                techno.SetDistanceToDevice(MainRider.ActivityDistance);
            }

            // The timestamp moves even when no Lorvavo device is connected, so the device search
            // runs at most once per interval.
            LastDistanceSetTimeStamp = TotalTime;
        }

        protected int GenerateRiderId()
        {
            return IdGenerator.GenerateId(allRiders.Keys);
        }

        private void BackupActivityIfNeeded()
        {
            // Example: with lastActivityBackupTime 31 and Time 61.9 the check is 31 < 31, so there
            // is no backup; at Time 62.0 it is 31 < 32 and a save starts.
            if (lastActivityBackupTime < (int) Time - ActivityBackupInterval)
            {
                SaveActivity().AsyncCall();
                lastActivityBackupTime = (int) Time;
            }
        }

        /// <summary>
        /// Returns null in non-debug builds when the main rider used simulators, and before the
        /// training has started.
        /// </summary>
        public ActivityData CreateActivity()
        {
            if (buildConfig.IsDebug == false && MainRider.UsedSimulators)
            {
                return null;
            }

            if (IsPrepared)
            {
                return null;
            }

            var activity = SetUpActivityDataBuilder().Build();

            // Reusing the recorded LocalId makes each backup and the final save describe the same
            // local activity.
            if (activityLocalId != default)
            {
                activity.LocalId = activityLocalId;
            }

            return activity;
        }

        protected virtual ActivityDataBuilder SetUpActivityDataBuilder()
        {
            var userManager = IoC.Get<IUserManager>();
            var platform = IoC.Get<PlatformMethods>();

            var user = userManager.GetUser();
            var deviceId = platform.DeviceId();

            return new ActivityDataBuilder(
                    SessionId,
                    StartTimeUtc,
                    user,
                    MainRider.CareerFtp,
                    deviceId,
                    TotalTime,
                    MainRider.TrainingTime,
                    MainRider.Distance)
                .SetTimeSeries(MainRider.SamplesBuffers)
                .SetPauses(Pauses)
                .SetLaps(MainRider.Laps)
                .SetSensors(deviceSetManager.DeviceSet)
                .SetCareerInfo(
                    MainRider.PedallingPoints,
                    MainRider.EstimatedFtp,
                    StartTimeUtc,
                    MainRider.ActivityDistance);
        }

        /// <summary>
        /// Throws when no activity manager was resolved. SavingActivity fires after SaveActivityNew
        /// returns; without upload, that is once the save is queued, not when it has finished.
        /// </summary>
        private async Task SaveActivity(bool allowUpload = false)
        {
            if (!ShouldSaveActivity) return;

            if (activityManager != null)
            {
                await SaveActivityNew(allowUpload);
            }
            else
            {
                Log.Error("No activity manager specified!");
                throw new NullReferenceException("No activity manager specified!");
            }

            SavingActivity?.Invoke();
        }

        private async Task SaveActivityNew(bool allowUpload = false)
        {
            if (TgManager.IsB2BGuest())
            {
                return;
            }

            // Waits for the previous save to finish before building the next activity, so the
            // LocalId that save recorded is reused.
            await activitySavingTask;

            var activity = CreateActivity();

            if (activity == null) {
                return;
            }

            // The save runs on the thread pool; activityLocalId and savedActivity are set only
            // after Save returns.
            activitySavingTask = Task.Run(() => {
                activityManager.Save(activity);
                activityLocalId = activity.LocalId;
                savedActivity = activity;
            });

            if (allowUpload == false) {
                return;
            }

            await activitySavingTask;

            // ActivityUpload is reset before the upload starts, so status messages for this
            // LocalId update it from None.
            this.ActivityUpload = ActivityUploadState.None;
            activityManager.UploadActivity(activity);
        }

        /// <summary>
        /// Waits for any pending save and returns the last saved activity, or null if nothing has
        /// been saved yet.
        /// </summary>
        public async Task<ActivityData> GetSavedActivity()
        {
            await activitySavingTask;
            return savedActivity;
        }
    }
}
