/*
 * Keeps the single app state the SignalR layer reports and raises events when it changes. It
 * starts as a NoRide AppStateData; StartTrainingSessionState replaces it with a new session in the
 * Loading phase, the Set methods edit that session through ChangeTrainingSessionData, and
 * EndTrainingSessionState returns to NoRide with data about the finished training. SetAppStateData
 * is the one place that stores a state and raises AppStateChanged, and it does so only when the
 * state differs or a send is forced. Live ride data goes out separately through RideDataChanged,
 * at most once per 500 ms, and one-off actions go through SendActionEvent.
 */
using JetBrains.Annotations;
using NLog;
using System;
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Action;
using Sydenor.Backend.Network.SignalR.AppState.Models.Training;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Workout;
using Sydenor.UI.Training;
using RouteTraining = Sydenor.Backend.Training.RouteTraining;
using TrainingState = Sydenor.Backend.Training.TrainingState;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    [UsedImplicitly]
    public class SignalRAppStateProvider : ISignalRAppStateProvider
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Attribute-to-name map handed to the data factory; the names match those that
        /// AppTrainingSessionData.ConnectedSensors reports.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, string> sensorDataMapper = new Dictionary<SydenorAttribute, string>
        {
            {SydenorAttribute.Speed, "speed"},
            {SydenorAttribute.Power, "power"},
            {SydenorAttribute.HeartRate, "heartRate"},
            {SydenorAttribute.Cadence, "cadence"}
        };

        private readonly AppTrainingDataFactory trainingDataFactory;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        /// <summary>
        /// Minimum gap between ride data events, checked against lastSendState by both
        /// UpdateTrainingRideData overloads.
        /// </summary>
        private readonly TimeSpan delay = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Time of the last ride data event sent. It starts at DateTime.MinValue, so the first call
        /// is never throttled, and it is set only after an event actually goes out.
        /// </summary>
        private DateTime lastSendState;
        /// <summary>
        /// Countdown length as SetCountdown receives it; -1, or any value not above zero, means no
        /// countdown. It is reset on every session start and end.
        /// </summary>
        private float countdownTimeToStart = -1f;

        /// <summary>
        /// AppStateChanged carries the whole stored state, RideDataChanged carries throttled live
        /// data, and SendActionEvent carries one-off actions that are never stored.
        /// </summary>
        public event EventHandler<AppStateEventArgs> AppStateChanged;
        public event EventHandler<RideDataEventArgs> RideDataChanged;
        public event EventHandler<SendActionEventArgs> SendActionEvent;

        /// <summary>
        /// Never null: set in the constructor and afterwards replaced only by SetAppStateData,
        /// which rejects null.
        /// </summary>
        public IAppState AppState { get; private set; }
        public string DeviceName { get; }
        
        /// <summary>
        /// Stores the value first so SetDataForPhase can read it; a positive value also moves the
        /// session to the Countdown phase, which writes it into the session. With no active session
        /// the phase change is dropped, but the value stays stored.
        /// </summary>
        public void SetCountdown(float timeToStart)
        {
            countdownTimeToStart = timeToStart;
            if (countdownTimeToStart > 0f)
            {
                SetTrainingSessionPhase(AppTrainingSessionPhaseType.Countdown);
            }
        }

        public SignalRAppStateProvider(ICurrentDateTimeProvider currentDateTimeProvider)
        {
            // The clock is read by both ride data updates, so a missing provider fails here at
            // construction.
            this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));
            AppState = new AppStateData
            {
                State = AppStateType.NoRide
            };
            trainingDataFactory = new AppTrainingDataFactory(sensorDataMapper);
            // Read once from Unity's SystemInfo when the provider is built.
            DeviceName = SystemInfo.deviceName;
        }

        public void EndTrainingSessionState()
        {
            // With no training, CreateLastTrainingData returns null, so the NoRide state carries
            // no last training data.
            EndTrainingSessionState(null, null);        
        }

        public void EndTrainingSessionState(ITraining training, ActivityData activity)
        {
            // Cleared so that a later session does not report a stale countdown.
            countdownTimeToStart = -1f;
            // Forced send: listeners get the NoRide state even when it equals the current one, for
            // example on a second end call for the same training.
            SetAppStateData(new AppStateData
            {
                State = AppStateType.NoRide,
                LastTrainingData = CreateLastTrainingData(training, activity)
            }, true);
        }
        
        public void StartTrainingSessionState(TrainingPrepareSettingsData trainingPrepareSettings)
        {
            // Any exception is logged and swallowed, and the current state stays as it was.
            try
            {
                var routeId = trainingPrepareSettings.RouteId;
    
                // A positive workout id wins over everything else, WatchMode included, and is
                // reported as the item id.
                if (trainingPrepareSettings.WorkoutId > 0)
                {
                    StartTrainingSessionState(AppTrainingSessionType.Workout, trainingPrepareSettings.WorkoutId, routeId, trainingPrepareSettings.SessionId);
                    return;
                }
                
                var type = AppTrainingSessionType.Training;
                int itemId;
                // Otherwise the item id comes from the event data, then the instant ride info,
                // then the route id. An event type other than Race or GroupRide keeps the Training
                // type.
                if (trainingPrepareSettings.EventData != null)
                {
                    itemId = trainingPrepareSettings.EventData.Id;
                    type = trainingPrepareSettings.EventData.Type switch
                    {
                        EventType.Race => AppTrainingSessionType.Race,
                        EventType.GroupRide => AppTrainingSessionType.GroupRide,
                        _ => type
                    };
                }
                else if (trainingPrepareSettings.InstantRideInfo != null)
                {
                    itemId = trainingPrepareSettings.InstantRideInfo.Id;
                    type = AppTrainingSessionType.InstantRide;
                }
                else
                {
                    itemId = routeId;
                    type = trainingPrepareSettings.RaceMode ? AppTrainingSessionType.Race : AppTrainingSessionType.FreeRide;
                }

                // WatchMode overrides the type chosen above but keeps its item id: event data of
                // type Race with id 7 gives WatchMode with item 7.
                if (trainingPrepareSettings.WatchMode)
                {
                    type = AppTrainingSessionType.WatchMode;
                }
                
                StartTrainingSessionState(type, itemId, routeId, trainingPrepareSettings.SessionId);
            }
            catch (Exception e)
            {
                Log.Error($"SignalR app state provider that starts training session state throws an exception: {e.Message}.");
            }
        }

        public void SetTrainingSessionState(ITraining training)
        {
            ChangeTrainingSessionData(
                "setTrainingSessionState",
                sessionData =>
                {
                    // TrainingState is set before SetDataForPhase. Warmup, Cooldown and Active are
                    // not among the phases that reset it to None, so the value survives.
                    sessionData.TrainingState = training.State.ToAppTrainingState();
                    var phase = training switch
                    {
                        WarmupTraining _ => AppTrainingSessionPhaseType.Warmup,
                        CooldownTraining _ => AppTrainingSessionPhaseType.Cooldown,
                        _ => AppTrainingSessionPhaseType.Active
                    };
                    // Also clears any summary and sets Countdown to -1, since none of these phases
                    // is Countdown.
                    SetDataForPhase(sessionData, phase);
                });
        }
        
        public void SetTrainingSessionSummary(AppTrainingSessionSummaryData summaryData)
        {
            ChangeTrainingSessionData(
                "setSessionSummary",
                sessionData =>
                {
                    // The summary is set before the phase change, and SetDataForPhase keeps it
                    // only because the phase is Summary; it also resets TrainingState to None.
                    sessionData.Summary = summaryData;
                    SetDataForPhase(sessionData, AppTrainingSessionPhaseType.Summary);
                });
        }

        /// <summary>
        /// Shared path for every session edit: clone the stored state, apply the change, then store
        /// the result.
        /// </summary>
        private void ChangeTrainingSessionData(string actionName, Action<AppTrainingSessionData> dataUpdate)
        {
            try
            {
                // Works on a copy so the stored state stays untouched until SetAppStateData
                // compares old and new; editing AppState in place would make the two equal, and no
                // event would be raised.
                var result = CloneAppTrainingSessionData();

                // Null when the current state is not a session, such as NoRide, so edits made
                // outside a session are silently dropped.
                if (result == null)
                {
                    return;
                }

                dataUpdate(result);
                SetAppStateData(result);
            }
            catch (Exception e)
            {
                // Exceptions thrown by dataUpdate, such as the one for an unknown camera mode, end
                // up here and leave the state unchanged.
                Log.Error($"SignalR app state provider training data session action '{actionName}' throws an exception: {e.Message}.");
            }
        }

        public void SetTrainingSessionTrainingState(TrainingState state)
        {
            ChangeTrainingSessionData(
                "setTrainingSessionTrainingState",
                sessionData => sessionData.TrainingState = state.ToAppTrainingState());
        }

        public void SetTrainingSessionPhase(AppTrainingSessionPhaseType phase)
        {
            ChangeTrainingSessionData(
                "setTrainingSessionPhase",
                sessionData => SetDataForPhase(sessionData, phase));
        }

        public void UpdateTrainingRideData(ITraining training)
        {
            var now = currentDateTimeProvider.GetNow();
            // Throttle check: with the last send at 10.0 s, a call at 10.3 s returns because 10.5
            // s is still ahead; a call at 10.5 s passes.
            if (lastSendState + delay > now)
            {
                return;
            }

            // Sends only during a session, which is created with State Ride, and only while the
            // training is running.
            if (AppState.State != AppStateType.Ride || !training.IsRunning)
            {
                return;
            }

            // Training types without a matching factory method give null, and then no event is
            // sent.
            AppTrainingData rideData = training switch
            {
                RouteTraining routeTraining => trainingDataFactory.CreateRideData(routeTraining),
                WorkoutTraining workoutTraining => trainingDataFactory.CreateRideData(workoutTraining),
                FreeRideTraining freeRideTraining => trainingDataFactory.CreateRideData(freeRideTraining),
                _ => null
            };

            if (rideData == null)
            {
                return;
            }

            RideDataChanged?.Invoke(this, new RideDataEventArgs(rideData));
            // Updated only after a send, so calls that were skipped do not push back the next
            // allowed send.
            lastSendState = now;
        }

        public void UpdateTrainingRideData(IRouteRider main, IEnumerable<IRouteRider> all)
        {
            var now = currentDateTimeProvider.GetNow();
            // Shares lastSendState with the other overload, so together the two send at most one
            // event per delay.
            if (lastSendState + delay > now)
            {
                return;
            }

            // Unlike the other overload, this one has no check that the training is running.
            if (AppState.State != AppStateType.Ride)
            {
                return;
            }

            var rideData = trainingDataFactory.CreateRideData(main, all);
            if (rideData == null)
            {
                return;
            }

            RideDataChanged?.Invoke(this, new RideDataEventArgs(rideData));
            lastSendState = now;
        }

        public void SetVideoControlModeState(VideoControlMode videoControlMode)
        {
            ChangeTrainingSessionData(
                "setVideoControlModeState",
                sessionData =>
                {
                    // An unknown mode throws; ChangeTrainingSessionData logs it, and the camera
                    // mode stays as it was.
                    sessionData.AppRideCameraMode = videoControlMode switch
                    {
                        VideoControlMode.Front => AppRideCameraMode.Front,
                        VideoControlMode.Rear => AppRideCameraMode.Rear,
                        VideoControlMode.AutoPanorama => AppRideCameraMode.AutoPanorama,
                        _ => throw new ArgumentOutOfRangeException(nameof(videoControlMode), videoControlMode, null)
                    };
                });
        }
        
        public void SetGuiState(bool guiVisible)
        {
            ChangeTrainingSessionData(
                "setGuiState",
                sessionData => sessionData.GuiVisible = guiVisible);
        }

        /// <summary>
        /// A call with only a type binds to this overload and leaves DialogData as it is; the
        /// two-argument overload below replaces DialogData and clears it when given null.
        /// </summary>
        public void SetTrainingSessionDialog(AppTrainingSessionDialogType type)
        {
            ChangeTrainingSessionData(
                "setTrainingSessionDialog",
                sessionData => sessionData.Dialog = type);
        }

        public void SendAction(SendActionType type, ISendActionData data)
        {
            // Actions go straight to listeners and never touch AppState.
            SendActionEvent?.Invoke(this, new SendActionEventArgs(type, data));
        }

        public void SendFlashMessage(string message)
        {
            SendAction(SendActionType.FlashMessage, new FlashMessageSendActionData(message));
        }

        /// <summary>
        /// A new session with constructor defaults (Ride state, visible GUI, front camera) replaces
        /// the current state; the send is not forced, so an identical session raises no event.
        /// </summary>
        private void StartTrainingSessionState(AppTrainingSessionType type, int itemId, int routeId, Guid sessionId)
        {
            // A countdown set before this call is lost, so SetCountdown has to come after the
            // session starts.
            countdownTimeToStart = -1f;
            SetAppStateData(new AppTrainingSessionData
            {
                Phase = AppTrainingSessionPhaseType.Loading,
                Type = type,
                ItemId = itemId,
                RouteId = routeId,
                SessionId = sessionId
            });
        }

        public void SetTrainingSessionDialog(AppTrainingSessionDialogType type, AppTrainingSessionDialogData dialogData = null)
        {
            ChangeTrainingSessionData(
                "setTrainingSessionDialog",
                sessionData =>
                {
                    sessionData.Dialog = type;
                    sessionData.DialogData = dialogData;
                });
        }

        public void SetActivityId(string activityId)
        {
            ChangeTrainingSessionData(
                "setActivityId",
                sessionData => sessionData.ActivityId = activityId);
        }

        public void SetCanTakeSnapshot(bool canTakeSnapshot)
        {
            ChangeTrainingSessionData(
                "setCanTakeSnapshot",
                sessionData => sessionData.CanTakeSnapshot = canTakeSnapshot);
        }

        private void SetDataForPhase(AppTrainingSessionData trainingSessionDataContext, AppTrainingSessionPhaseType phase)
        {
            // Countdown gets a value only in the Countdown phase with a positive stored time: the
            // time is multiplied by 1000 and rounded half away from zero, so 2.4996 gives 2499.6
            // and then 2500.
            if (countdownTimeToStart > 0f && phase == AppTrainingSessionPhaseType.Countdown)
            {
                trainingSessionDataContext.Countdown = Convert.ToInt32(Math.Round(countdownTimeToStart * 1000f, MidpointRounding.AwayFromZero));
            }
            else
            {
                trainingSessionDataContext.Countdown = -1;
            }

            trainingSessionDataContext.Phase = phase;
            // These three phases report TrainingState None; other phases keep whatever value the
            // caller set.
            switch (trainingSessionDataContext.Phase)
            {
                case AppTrainingSessionPhaseType.Loading:
                case AppTrainingSessionPhaseType.Countdown:
                case AppTrainingSessionPhaseType.Summary:
                    trainingSessionDataContext.TrainingState = AppStateTrainingState.None;
                    break;
            }
            
            // A summary is kept only while the session is in the Summary phase.
            if (phase != AppTrainingSessionPhaseType.Summary)
            {
                trainingSessionDataContext.Summary = null;
            }
        }

        private void SetAppStateData(IAppState newAppState, bool forceSend = false)
        {
            if (newAppState == null)
            {
                throw new ArgumentNullException(nameof(newAppState));
            }

            // Uses the Equals override of the stored state's runtime type.
            var isEqual = AppState.Equals(newAppState);
            if (!isEqual)
            {
                // When the states are equal the old instance is kept, so a forced send reports the
                // state already stored.
                AppState = newAppState;
            }

            // Returns when the send is neither forced nor caused by a change.
            if (!(forceSend || !isEqual))
            {
                return;
            }

            AppStateChanged?.Invoke(this, new AppStateEventArgs(AppState));
        }

        private AppTrainingSessionData CloneAppTrainingSessionData()
        {
            // Null for a NoRide state; otherwise a separate copy made by Clone.
            return (AppState as AppTrainingSessionData)?.Clone();
        }

        /// <summary>
        /// Event and group ride trainings report the event id, and route trainings report the route
        /// id. Any other training type yields no last-training info.
        /// </summary>
        private LastTrainingData CreateLastTrainingData(ITraining training = null, ActivityData activity = null)
        {
            // Workout trainings are accepted as well and report the workout id as the item id.
            if (training == null || !(training is GroupRideTraining || training is EventTraining || training is RouteTraining || training is WorkoutTraining))
            {
                return null;
            }

            // Switch arms are tried in order, so a training that matches more than one listed type
            // takes the first arm it matches.
            var itemId = training switch
            {
                GroupRideTraining groupRideTraining => groupRideTraining.EventId,
                EventTraining eventTraining => eventTraining.EventId,
                RouteTraining routeTraining => routeTraining.RouteId,
                WorkoutTraining workoutTraining => workoutTraining.Workout.Id,
                _ => throw new ArgumentNullException("itemId")
            };


            // Group rides that have instant ride info report InstantRide, route trainings in race
            // or time trial mode report Race and other route trainings report FreeRide.
            var type = training switch
            {
                GroupRideTraining groupRideTraining => groupRideTraining.InstantRideInfo != null
                    ? AppTrainingSessionType.InstantRide
                    : AppTrainingSessionType.GroupRide,
                EventTraining _ => AppTrainingSessionType.Race,
                RouteTraining routeTraining => routeTraining.IsRaceOrTimeTrialMode
                    ? AppTrainingSessionType.Race
                    : AppTrainingSessionType.FreeRide,
                WorkoutTraining _ => AppTrainingSessionType.Workout,
                _ => throw new ArgumentOutOfRangeException("type")
            };
            
            // ActivityCreated is true exactly when an activity was passed, so it is never null
            // here.
            return new LastTrainingData
            {
                ActivityCreated = activity != null, 
                ItemId = itemId, 
                Type = type
            };
        }

        public void SetEventResult(List<UserSplitResultData> allResults, UserSplitResultData userResult)
        {
            // Wraps the user's result and the full result list in a new event result on the
            // session; the call is ignored outside a session.
            ChangeTrainingSessionData(
                    "SetEventResult",
                    sessionData => sessionData.EventResult = new AppTrainingSessionEventResult(userResult, allResults));
        }
    }
}
