/*
 * Dialogs the app reports. The names match CompAppDialogType plus None, and None shifts each
 * numeric value here up by one.
 */
using Newtonsoft.Json;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum AppTrainingSessionDialogType {
        None,
        ResumeOrRestartJustRide,
        RideNextDialogJustRide,
        RideNextDialogInstantRide,
        LevelUpDialog,
        PersonalRecordDialog
    }
}
