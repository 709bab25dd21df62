/*
 * Training session phases from loading to summary, written to JSON through CamelCaseEnumConverter.
 */
using Newtonsoft.Json;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum AppTrainingSessionPhaseType
    {
        Loading,
        Warmup,
        Countdown,
        Active,
        Cooldown,
        Summary,
    }
}
