/*
 * Full app state while a ride session is active: session type, phase, item and route ids, dialog,
 * training state, camera mode, countdown, GUI visibility, summary, event result and ids, each
 * serialized under the JSON name in its attribute. The provider never edits the stored instance;
 * it takes a Clone, changes the copy and compares it with the old one through Equals to decide
 * whether to send. The nested enums and class pair a dialog with an action, and their enum values
 * are written through CamelCaseEnumConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class AppTrainingSessionData : AppStateData
    {
        [JsonProperty("type")]
        public AppTrainingSessionType Type { get; set; }
        [JsonProperty("phase")]
        public AppTrainingSessionPhaseType Phase { get; set; }
        [JsonProperty("itemId")]
        public int ItemId { get; set; }
        [JsonProperty("routeId")]
        public int RouteId { get; set; }
        [JsonProperty("dialog")]
        public AppTrainingSessionDialogType Dialog { get; set; }
        [JsonProperty("trainingState")]
        public AppStateTrainingState TrainingState { get; set; }
        /// <summary>
        /// Computed on every read as a new list with the same four sensor names, so it is never
        /// null and always serialized.
        /// </summary>
        [JsonProperty("connectedSensors")]
        public List<string> ConnectedSensors => new List<string>
        {
            "speed", 
            "heartRate",
            "power",
            "cadence"
        };
        [JsonProperty("appRideCameraMode")]
        public AppRideCameraMode AppRideCameraMode { get; set; }
        /// <summary>
        /// -1 means no countdown; the provider writes a value here only in the Countdown phase.
        /// </summary>
        [JsonProperty("countdown")]
        public int Countdown { get; set; } = -1;
        [JsonProperty("guiVisible")]
        public bool GuiVisible { get; set; }
        [JsonProperty("summary")]
        public AppTrainingSessionSummaryData Summary { get; set; }
        [JsonProperty("eventResult")]
        public AppTrainingSessionEventResult EventResult { get; set; }
        [JsonProperty("dialogData")]
        public AppTrainingSessionDialogData DialogData { get; set; }
        [JsonProperty("activityId")]
        public string ActivityId { get; set; }
        [JsonProperty("sessionId")]
        public Guid SessionId { get; set; }
        /// <summary>
        /// True by default, so a new session allows snapshots until SetCanTakeSnapshot says
        /// otherwise.
        /// </summary>
        [JsonProperty("canTakeSnapshot")]
        public bool CanTakeSnapshot { get; set; } = true;

        /// <summary>
        /// State is set to Ride so that the provider's ride data updates, which require Ride, pass
        /// for any new session; the GUI starts visible with the front camera.
        /// </summary>
        public AppTrainingSessionData()
        {
            State = AppStateType.Ride;
            GuiVisible = true;
            AppRideCameraMode = AppRideCameraMode.Front;
        }

        /// <summary>
        /// Deep copy made by serializing to JSON and parsing back, so only what the serializer
        /// writes and reads survives; edits to the copy leave the original untouched, which the
        /// provider relies on to detect changes.
        /// </summary>
        public AppTrainingSessionData Clone()
        {
            return SignalRJson.FromString<AppTrainingSessionData>(SignalRJson.ToJson(this));
        }

        public override bool Equals(object obj)
        {
            // Includes base.Equals, so LastTrainingData also takes part in the comparison.
            return obj is AppTrainingSessionData data &&
                   base.Equals(obj) &&
                   State == data.State &&
                   Type == data.Type &&
                   Phase == data.Phase &&
                   ItemId == data.ItemId &&
                   RouteId == data.RouteId &&
                   Dialog == data.Dialog &&
                   TrainingState == data.TrainingState &&
                   ((ConnectedSensors == null && data.ConnectedSensors == null) || ConnectedSensors.SequenceEqual(data.ConnectedSensors)) &&
                   AppRideCameraMode == data.AppRideCameraMode &&
                   GuiVisible == data.GuiVisible &&
                   SessionId == data.SessionId &&
                   CanTakeSnapshot == data.CanTakeSnapshot &&
                   ActivityId == data.ActivityId &&
                   EqualityComparer<AppTrainingSessionSummaryData>.Default.Equals(Summary, data.Summary) &&
                   EqualityComparer<AppTrainingSessionEventResult>.Default.Equals(EventResult, data.EventResult);
        }

        public override int GetHashCode()
        {
            // Starts from a fixed seed, mixes in the base class hash, then multiplies the running
            // value by a fixed constant and adds each field's hash in turn.
            int hashCode = 1951548828;
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + State.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + Phase.GetHashCode();
            hashCode = hashCode * -1521134295 + ItemId.GetHashCode();
            hashCode = hashCode * -1521134295 + RouteId.GetHashCode();
            hashCode = hashCode * -1521134295 + Dialog.GetHashCode();
            hashCode = hashCode * -1521134295 + TrainingState.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<List<string>>.Default.GetHashCode(ConnectedSensors);
            hashCode = hashCode * -1521134295 + Countdown.GetHashCode();
            hashCode = hashCode * -1521134295 + AppRideCameraMode.GetHashCode();
            hashCode = hashCode * -1521134295 + GuiVisible.GetHashCode();
            hashCode = hashCode * -1521134295 + SessionId.GetHashCode();
            hashCode = hashCode * -1521134295 + CanTakeSnapshot.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ActivityId);
            hashCode = hashCode * -1521134295 + EqualityComparer<AppTrainingSessionSummaryData>.Default.GetHashCode(Summary);
            hashCode = hashCode * -1521134295 + EqualityComparer<AppTrainingSessionEventResult>.Default.GetHashCode(EventResult);
            return hashCode;
        }

        /// <summary>
        /// Read and written as JSON through CamelCaseEnumConverter, like DialogActionType below.
        /// </summary>
        [JsonConverter(typeof(CamelCaseEnumConverter))]
        public enum DialogType
        {
            None,
            ResumeOrRestartJustRide
        }

        /// <summary>
        /// Pairs a dialog with the action taken on it, under the JSON names "dialog" and "type".
        /// </summary>
        public class CompAppDialogActionData
        {
            [JsonProperty("dialog")]
            public DialogType Dialog { get; set; }
            [JsonProperty("type")]
            public DialogActionType Type { get; set; }
        }

        [JsonConverter(typeof(CamelCaseEnumConverter))]
        public enum DialogActionType
        {
            Default,
            Cancel
        }
    }
}
