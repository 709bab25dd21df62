/*
 * Extra data attached to a session dialog: route id, item id and a personal record count, under
 * the JSON names shown.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class AppTrainingSessionDialogData
    {
        [JsonProperty("routeId")]
        public int RouteId { get; set; }
        
        [JsonProperty("itemId")]
        public int ItemId { get; set; }
        
        [JsonProperty("personalRecordQty")]
        public int PersonalRecordQty { get; set; }
    }
}
