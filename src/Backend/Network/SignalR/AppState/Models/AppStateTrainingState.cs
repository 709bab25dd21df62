/*
 * Training progress reported in app state, from None through Prepared, Running and Paused to
 * Finished.
 */
using Newtonsoft.Json;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum AppStateTrainingState
    {
        None,
        Prepared,
        Running,
        Paused,
        Finished
    }
}
