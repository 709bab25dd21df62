/*
 * Kinds of training session reported in app state, written to JSON through CamelCaseEnumConverter.
 */
using Newtonsoft.Json;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum AppTrainingSessionType {
        Training,
        FreeRide,
        Workout,
        Race,
        GroupRide,
        WatchMode,
        InstantRide
    }
}
