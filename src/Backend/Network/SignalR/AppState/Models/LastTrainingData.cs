/*
 * Describes the training that just ended and is attached to the NoRide state: session type, item
 * id, and whether an activity was created. Value equality over all three fields lets the provider
 * treat a repeated end state as unchanged; a null ActivityCreated equals only another null.
 */
using System;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class LastTrainingData
    {
        [JsonProperty("type")]
        public AppTrainingSessionType Type { get; set; }
        [JsonProperty("itemId")]
        public int ItemId { get; set; }
        [JsonProperty("activityCreated")]
        public bool? ActivityCreated { get; set; }

        public override bool Equals(object obj)
        {
            return obj is LastTrainingData data &&
                   ActivityCreated == data.ActivityCreated &&
                   ItemId == data.ItemId &&
                   Type == data.Type;
        }

        public override int GetHashCode()
        {
            int hashCode = -2017686700;
            hashCode = hashCode * -1521134295 + ActivityCreated.GetHashCode();
            hashCode = hashCode * -1521134295 + ItemId.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            return hashCode;
        }
    }
}
