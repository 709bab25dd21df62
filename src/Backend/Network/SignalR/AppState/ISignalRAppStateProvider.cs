/*
 * Holds the app's ride and training state and publishes changes through three events, for app
 * state, ride data and outgoing actions. Setters cover the training session's countdown, start,
 * state, phase, dialog, summary and end, plus video control mode, GUI visibility, event results,
 * activity id and snapshot availability.
 */
using System;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Action;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Training;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    public interface ISignalRAppStateProvider
    {
        event EventHandler<AppStateEventArgs> AppStateChanged;
        event EventHandler<RideDataEventArgs> RideDataChanged;
        event EventHandler<SendActionEventArgs> SendActionEvent;
        string DeviceName { get; }
        IAppState AppState { get; }
        
        void SetCountdown(float timeToStart);
        void EndTrainingSessionState();

        /// <summary>
        /// The second overload also takes the finished training and its activity data.
        /// </summary>
        void EndTrainingSessionState(ITraining training, Activity.Model.ActivityData activity);

        void StartTrainingSessionState(TrainingPrepareSettingsData trainingPrepareSettings);

        void SetTrainingSessionState(ITraining training);

        void SetTrainingSessionTrainingState(TrainingState state);

        /// <summary>
        /// dialogData defaults to null, so a dialog type can be set without extra data.
        /// </summary>
        void SetTrainingSessionDialog(AppTrainingSessionDialogType type, AppTrainingSessionDialogData dialogData = null);

        void SetTrainingSessionPhase(AppTrainingSessionPhaseType phase);

        void SetTrainingSessionSummary(AppTrainingSessionSummaryData summaryData);

        void UpdateTrainingRideData(ITraining training);

        /// <summary>
        /// Ride data can come from a whole ITraining or from a main rider plus the full rider list.
        /// </summary>
        void UpdateTrainingRideData(IRouteRider mainRider, System.Collections.Generic.IEnumerable<IRouteRider> allRiders);

        void SetVideoControlModeState(VideoControlMode videoControlMode);

        void SetGuiState(bool guiVisible);

        /// <summary>
        /// SendActionType has one member, FlashMessage, so any data passed here goes with that
        /// type.
        /// </summary>
        void SendAction(SendActionType type, ISendActionData data);

        void SendFlashMessage(string message);

        /// <summary>
        /// Takes the full list of split results plus the user's own entry.
        /// </summary>
        void SetEventResult(System.Collections.Generic.List<UserSplitResultData> allResults, UserSplitResultData userResult);

        void SetActivityId(string activityId);

        void SetCanTakeSnapshot(bool canTakeSnapshot);
    }
}
