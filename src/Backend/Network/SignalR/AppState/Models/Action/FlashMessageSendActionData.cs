/*
 * Carries one text, set through the constructor, that serializes to JSON as {"message": ...}.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Action
{
    public class FlashMessageSendActionData: ISendActionData
    {
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        public FlashMessageSendActionData(string message)
        {
            Message = message;
        }
    }
}
