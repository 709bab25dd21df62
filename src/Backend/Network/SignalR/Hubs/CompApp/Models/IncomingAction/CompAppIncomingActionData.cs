/*
 * Payload types for actions arriving from the app, read from JSON under the keys named in the
 * JsonProperty attributes. Each class carries one action's fields: a position distance, summary
 * closing with snapshots, a dialog response, a snapshot upload, and session or workout start
 * requests.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
    public class CompAppChangePositionData
    {
        [JsonProperty("distance")]
        public double Distance { get; set; }
    }
    
    public class CompAppCloseSummaryData
    {
        [JsonProperty("save")]
        public bool Save { get; set; }

        [JsonProperty("snapshots")]
        public List<string> Snapshots { get; set; }
    }

    public class CompAppDialogActionData
    {
        [JsonProperty("dialog")]
        public CompAppDialogType Dialog { get; set; }

        /// <summary>
        /// Dialog data keeps both the old "type" key and the newer "action" key, so either form of
        /// message fills one of them.
        /// </summary>
        [JsonProperty("type")]
        [System.Obsolete("Applies only to CompApp versions lower than 1.0.0.")]
        public CompAppDialogActionType Type { get; set; }
        
        [JsonProperty("action")]
        public CompAppDialogActionType Action { get; set; }
    }

    public class CompAppSnapshotUploadData
    {
        [JsonProperty("activityId")]
        public string ActivityId { get; set; }
        
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }
        
        [JsonProperty("snapshots")]
        public List<string> Snapshots { get; set; }
    }
    
    public class CompAppStartTrainingSessionAction
    {
        /// <summary>
        /// The C# name RecommendId differs from its JSON key "recommId"; renaming the key breaks
        /// matching with the app's messages.
        /// </summary>
        [JsonProperty("recommId")]
        public string RecommendId { get; set; }
        
        [JsonProperty("itemId")]
        public int ItemId { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }

    /// <summary>
    /// A workout start carries everything a session start does plus a route id.
    /// </summary>
    public class CompAppStartWorkoutAction : CompAppStartTrainingSessionAction
    {
        [JsonProperty("routeId")]
        public int RouteId { get; set; }
    }
}
