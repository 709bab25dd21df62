/*
 * Kinds of outgoing action, written to JSON through CamelCaseEnumConverter.
 */
using Newtonsoft.Json;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Action
{
    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum SendActionType {
        FlashMessage,
    }
}
