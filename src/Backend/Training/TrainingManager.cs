/*
 * Creates and tracks training sessions: each Create method builds rider settings from the current
 * user, wraps them in the matching rider type, constructs the training and registers it, which
 * subscribes to its StateChanged event. On every state change the session state is published to
 * the app state provider, and a finished training is removed, optionally sent on as an activity,
 * and its career session is either saved or deleted once its saved activity task completes. After
 * each change the manager checks that at most one training is in progress and throws otherwise.
 * Services are fetched from the IoC container once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Career;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Workout;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.Workout;
using PeldaRia.Configurations;
using PeldaRia.Logging;

namespace Sydenor.Backend.Training
{
    public class TrainingManager
    {
        public IReadOnlyList<ITraining> Trainings => _trainings;
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IUserManager _userManager;

        private readonly List<ITraining> _trainings;
        private readonly DeviceSetManager _deviceSetManager;
        private readonly CareerManager _careerManager;
        private readonly TgManager _tgManager;
        private readonly IBuildConfig _buildConfig;
        private readonly ISignalRAppStateProvider _appStateProvider;
        private readonly IUserAvatarManager _userAvatarManager;
        private readonly IAssetInstanceManager _assetInstanceManager;

        /// <summary>
        /// The IoC container must already hold all these services when a manager is built.
        /// </summary>
        public TrainingManager()
        {
            _userManager = IoC.Get<IUserManager>();
            _deviceSetManager = IoC.Get<DeviceSetManager>();
            _trainings = new List<ITraining>();
            _careerManager = IoC.Get<CareerManager>();
            _tgManager = IoC.Get<TgManager>();
            _buildConfig = IoC.Get<IBuildConfig>();
            _appStateProvider = IoC.Get<ISignalRAppStateProvider>();
            _userAvatarManager = IoC.Get<IUserAvatarManager>();
            _assetInstanceManager = IoC.Get<IAssetInstanceManager>();
        }

        public WarmupTraining CreateWarmUpTraining(string name, Guid sessionId)
        {
            var rider = new FreeRideRider(CreateRiderSettings<RealRiderSettings>());
            WarmupTraining result = new WarmupTraining(rider, sessionId, name);
            AddTraining(result);
            return result;
        }

        public CooldownTraining CreateCoolDownTraining(string name, Guid sessionId)
        {
            var rider = new FreeRideRider(CreateRiderSettings<RealRiderSettings>());
            CooldownTraining result = new CooldownTraining(rider, sessionId, name);
            AddTraining(result);
            return result;
        }

        public RouteTraining CreateRouteTraining(RouteDetailData route, Activity.Model.ActivityTrainingType activityTrainingType, Guid sessionId)
        {
            var rider = new RouteRider(CreateRiderSettings<BaseRouteRiderSettings>(route));
            RouteTraining result = new RouteTraining(rider, sessionId, route, activityTrainingType);
            AddTraining(result);
            return result;
        }

        public RaceTraining CreateOnlineRaceTraining(RouteDetailData route, EventData eventData, Guid sessionId)
        {
            // Event data can force the rider's jersey and male or female preset; these are set
            // through the setup action after the default settings.
            var rider = new RouteRider(CreateRiderSettings<BaseRouteRiderSettings>(route, riderSettings =>
            {
                riderSettings.ForceJerseyId = eventData.ForceJerseyId;
                riderSettings.ForceMalePresetId = eventData.ForcePresetMaleId;
                riderSettings.ForceFemalePresetId = eventData.ForcePresetFemaleId;
            }));
            var result = new RaceTraining(rider, sessionId, route, eventData);
            AddTraining(result);
            return result;
        }

        public GroupRideTraining CreateGroupRiderTraining(RouteDetailData route, GroupRideData eventData, Guid sessionId)
        {
            var rider = new RouteRider(CreateRiderSettings<BaseRouteRiderSettings>(route, riderSettings =>
            {
                riderSettings.ForceJerseyId = eventData.ForceJerseyId;
                riderSettings.ForceMalePresetId = eventData.ForcePresetMaleId;
                riderSettings.ForceFemalePresetId = eventData.ForcePresetFemaleId;
            }));
            var result = new GroupRideTraining(rider, sessionId, route, eventData);
            AddTraining(result);
            return result;
        }

        public GroupRideTraining CreateInstantGroupRiderTraining(RouteDetailData route, InstantRideDetail instantRide, Guid sessionId)
        {
            var rider = new RouteRider(CreateRiderSettings<BaseRouteRiderSettings>(route));
            var result = new GroupRideTraining(rider, sessionId, route, instantRide);
            AddTraining(result);
            return result;
        }

        public WorkoutTraining CreateWorkoutTraining(WorkoutData workout, RouteDetailData route, Guid sessionId)
        {
            // The workout is attached to the rider settings before the rider is created.
            var rider = new WorkoutRider(CreateRiderSettings<WorkoutRiderSettings>(route, s => s.WorkoutData = workout));
            WorkoutTraining result = new WorkoutTraining(rider, route, sessionId, s => s.PrimaryValue);
            AddTraining(result);
            return result;
        }

        /// <summary>
        /// Returns the first match in insertion order, or default (null for reference types) when
        /// none matches.
        /// </summary>
        public T GetTraining<T>(Predicate<T> match = null) where T : ITraining
        {
            foreach (var training in _trainings)
            {
                if (training is T castTraining && (match == null || match(castTraining)))
                {
                    return castTraining;
                }
            }

            return default(T);
        }
        
        /// <summary>
        /// Always returns a new list, empty when nothing matches.
        /// </summary>
        public List<T> GetTrainings<T>(Predicate<T> match = null) where T : ITraining
        {
            var result = new List<T>();
            foreach (var training in _trainings)
            {
                if (training is T castTraining && (match == null || match(castTraining)))
                {
                    result.Add(castTraining);
                }
            }

            return result;
        }

        public void ClearAllTrainings()
        {
            // Iterates a copy because Finish can remove the training from _trainings mid-loop,
            // which would break the List enumerator.
            foreach (var training in _trainings.ToList())
            {
                // Finish calls RemoveTraining.
                if (!training.Finish())
                {
                    // A training whose Finish returns false is removed here instead.
                    RemoveTraining(training);
                }
            }
        }

        /// <summary>
        /// Subscribing before adding means state changes reach OnTrainingStateChanged from the
        /// moment the training is listed.
        /// </summary>
        private void AddTraining(ITraining training)
        {
            training.StateChanged += OnTrainingStateChanged;
            _trainings.Add(training);
        }

        private bool RemoveTraining(ITraining training)
        {
            // Unsubscribes only when the training was present, so removing twice is harmless.
            bool removed = _trainings.Remove(training);
            if (removed)
            {
                training.StateChanged -= OnTrainingStateChanged;
            }
            return removed;
        }

        private void OnTrainingStateChanged(ITraining training)
        {
            // Published for every change, including the final one.
            _appStateProvider.SetTrainingSessionState(training);
            if (training.IsFinished)
            {
                RemoveTraining(training);

                if (_buildConfig.IsLorvavoApp)
                {
                    // Only in that app build; the call is not awaited.
                    _tgManager.SendTgActivityAsync(training.CreateActivity()).AsyncCall();
                }
                
                // The continuation runs on the caller's synchronization context, so this handler
                // must run on a thread that has one.
                training.GetSavedActivity().ContinueWith(t =>
                {
                    // No saved activity means the career session is deleted.
                    if (t.Result == null)
                    {
                        _careerManager.DeleteSession(training.CareerSession);
                    }
                    else
                    {
                        // A saved activity keeps its career session only when the training allows
                        // import; otherwise the session is left as is.
                        if (training.AllowActivityImport)
                        {
                            _careerManager.SaveSession(training.CareerSession);
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            // Runs after removal, so a finished training never counts toward the limit.
            CheckRunningTrainingsCount();
        }

        private void CheckRunningTrainingsCount()
        {
            // More than one training in progress is treated as an error: it is logged and an
            // exception is raised to the caller of the event.
            if (_trainings.Count(t => t.InProgress) > 1)
            {
                Log.Error("More than one running training.");
                throw new Exception("More than one running training.");
            }
        }

        /// <summary>
        /// Defaults come from the current user and services: weight, user data, device set manager,
        /// an FTP estimator by gender (null for other values), a new career session and bike
        /// properties from the avatar setup.
        /// </summary>
        private T CreateRiderSettings<T>(Action<T> setUpAction = null) where T : RealRiderSettings, new()
        {
            UserData user = _userManager.GetUser();

            T result = new T
            {
                Weight = user.Weight,
                UserData = user,
                DeviceSetManager = _deviceSetManager,
                FtpEstimator = FtpEstimator.CreateDefaultEstimator(user.Gender),
                CareerTrainingSession = _careerManager.CreateSession(),
                BikePhysicalModelProperties = _userAvatarManager.GetCurrentUserAvatarSetup().GetBikePropertiesFromSetup(_assetInstanceManager),
            };

            // Runs after the defaults so the caller can override any of them.
            setUpAction?.Invoke(result);

            return result;
        }

        private T CreateRiderSettings<T>(RouteDetailData route, Action<T> setUpAction = null) where T : BaseRouteRiderSettings, new()
        {
            // Route is set before the caller's setup action runs.
            T result = CreateRiderSettings<T>(s => { s.Route = route.TrajectoryForRoute(); });

            UserAvatarSetup userAvatarSetup = _userAvatarManager.GetCurrentUserAvatarSetup();
            
            setUpAction?.Invoke(result);
            // Set after the caller's action, so these two values cannot be overridden by it; bike
            // properties are computed a second time here.
            result.AvatarSetup = userAvatarSetup;
            result.BikePhysicalModelProperties = userAvatarSetup.GetBikePropertiesFromSetup(_assetInstanceManager);

            return result;
        }
    }
}
