/*
 * Dialog kinds from CompApp. The names match AppTrainingSessionDialogType without None, so each
 * numeric value here is one lower.
 */
using Newtonsoft.Json;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum CompAppDialogType
    {
        ResumeOrRestartJustRide,
        RideNextDialogJustRide,
        RideNextDialogInstantRide,
        LevelUpDialog,
        PersonalRecordDialog
    }
}
